/// <summary>
/// Arsenal item states: four main states and nine extended display states.
/// </summary>
public enum ArsenalMainStates
{
    empty,
    dont_have,
    bought,
    equipped
}

public enum ArsenalExtendedStates
{
	empty,
	buy,
	promo,
    crate,
	bought,
	equipped, 
    delivery,
    delivered,
    play
}
