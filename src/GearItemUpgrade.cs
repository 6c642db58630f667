/*
 * One upgrade level: an upgraded value, a power increase, a currency flag and a base price scaled
 * by a runtime coefficient.
 */
using UnityEngine;

public class GearItemUpgrade : ScriptableObject
{
	public float theValue;
	public int powerIncrease;
    public bool currencyTypeIsSoft = true;    
    
    [SerializeField] private int price = 1;    
	float _priceCoefficient = 1.0F;

	public float PriceCoefficient
	{
		get { return _priceCoefficient; }
		set { _priceCoefficient = value; }
	}

    public int Price
	{
        // Scales and truncates toward zero: price 3 with coefficient 1.5 gives 4.5, read as 4. The
        // setter stores the unscaled base.
        get { return (int)(price * PriceCoefficient); }
        set { price = value; }
	}
}
