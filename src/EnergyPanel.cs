/*
 * Draws the player's energy as a row of slot icons, a text count and a refill timer, reading all
 * values from DailyChallengeController every frame. Start clones the full, empty and caution
 * templates under their own parents, so the three containers hold matching children and are
 * indexed by the same slot number. Update runs the timer first, then the label and icons. The
 * icons are redrawn only when the energy value has changed. A drop in energy plays a fade and
 * impact animation on the slot that was just emptied.
 */
using Galnovia.AnimEngine;
using UnityEngine;
using UnityHelpers;

public class EnergyPanel : MonoBehaviour {
	public UIText energyLabel;
	public UIText energyCounter;
	public GameObject energyFull;
	public GameObject energyEmpty;
	public GameObject energyCaution;
	public GameObject buyEnergyButton;
	/// <summary>
	/// Horizontal step between slots: clone k sits k × xOffset from the template's x. With -50 and
	/// five slots, they land at 0, -50, -100, -150 and -200.
	/// </summary>
	public float xOffset = -50;

	private Transform fullContainer, emptyContainer, cautionContainer;
	long previousSeconds = -1;
	/// <summary>
	/// Holds the last value drawn. The initial -1, and the int.MinValue set in OnEnable, force a
	/// redraw on the next frame. No energy value is below int.MinValue, so that first redraw never
	/// counts as a loss.
	/// </summary>
	int previousEnergy = -1;
	bool started= false;
	private bool forceUpdate = false;

	void Start() {
		if (buyEnergyButton) {
			UIButtonDelegate button = buyEnergyButton.SafeComponent<UIButtonDelegate>();
			// Passes PopupLoader a callback that calls ShowBuyPopup on the NotEnoughEnergyPopup it
			// supplies.
			button.onClickHandler = () => {
				PopupLoader.Instance.GetPopup<NotEnoughEnergyPopup>((energy) => energy.ShowBuyPopup(), null);
			};
		}

		if (energyFull && energyEmpty) {
			fullContainer = energyFull.transform.parent;
			emptyContainer = energyEmpty.transform.parent;
			// energyCaution is dereferenced here too, so it must be assigned whenever the full and
			// empty templates are.
			cautionContainer = energyCaution.transform.parent;
			Vector3 newPos = energyFull.transform.localPosition;
			// The loop starts at 1 because the template is slot 0. With a maximum of 5 it adds 4
			// clones per container. Each clone is appended as the next child, so child index
			// equals slot index as long as the template was its parent's only child.
			for(int i = 1; i < DailyChallengeController.GetMaxEnergy(); i++) {
				GameObject newFull = NGUITools.AddChild(fullContainer.gameObject, energyFull);
				GameObject newEmpty = NGUITools.AddChild(emptyContainer.gameObject, energyEmpty);
				GameObject newCaution = NGUITools.AddChild(cautionContainer.gameObject, energyCaution);

				newPos.x += xOffset;
				newFull.transform.localPosition = newPos;
				newEmpty.transform.localPosition = newPos;
				newCaution.transform.localPosition = newPos;
			}
		}

		started = true;
	}

	void OnEnable() {
		previousEnergy = int.MinValue;
	}

	void Update() {
		UpdateTimer();
		UpdateEnergyLabel();
	}
		
	void UpdateEnergyLabel() {
		if (energyLabel != null) {
			energyLabel.text = DailyChallengeController.GetCurrentEnergy() + " / " + DailyChallengeController.GetMaxEnergy();
		}

		if (energyFull && energyEmpty) {
            int currEnergy = DailyChallengeController.GetCurrentEnergy();
            int maxEnergy = DailyChallengeController.GetMaxEnergy();
            
            bool lostEnergy = currEnergy < previousEnergy;
            if (currEnergy == previousEnergy && forceUpdate == false) {
                return;
            }
            forceUpdate = false;
			previousEnergy = currEnergy;
            if (currEnergy > 0)
            {
                energyCounter.gameObject.SetActive(false);

                fullContainer.gameObject.SetActive(true);
                cautionContainer.gameObject.SetActive(true);
                emptyContainer.gameObject.SetActive(true);

                for (int i = 0; i < maxEnergy; i++) {
                    // Slots fill from the high-index end: slot i is lit when maxEnergy - i <=
                    // currEnergy. With max 5 and 2 energy, only slots 3 and 4 are lit and slots
                    // 0-2 show empty.
                    if (maxEnergy - i <= currEnergy) {
                        // Above 3 energy, every lit slot uses the full sprite. At 3 or fewer, they
                        // all switch to the caution sprite.
                        if (currEnergy > 3) {
                            fullContainer.GetChild(i).gameObject.SetActive(true);
                            UISpriteBlink blinker = fullContainer.GetChild(i).gameObject.SafeComponent<UISpriteBlink>();
                            blinker.SetAnimationParams(fullContainer.GetChild(i).gameObject);
                            blinker.OnFinished = null;
                            blinker.Play();
                            cautionContainer.GetChild(i).gameObject.SetActive(false);
                            emptyContainer.GetChild(i).gameObject.SetActive(false);
                        }
                        else {
                            cautionContainer.GetChild(i).gameObject.SetActive(true);
                            UISpriteBlink blinker = cautionContainer.GetChild(i).gameObject.SafeComponent<UISpriteBlink>();
                            blinker.SetAnimationParams(cautionContainer.GetChild(i).gameObject);
                            blinker.OnFinished = null;
                            blinker.Play();
                            fullContainer.GetChild(i).gameObject.SetActive(false);
                            emptyContainer.GetChild(i).gameObject.SetActive(false);
                        }
                    }
                    else {
                        fullContainer.GetChild(i).gameObject.SetActive(false);
                        cautionContainer.GetChild(i).gameObject.SetActive(false);
                        emptyContainer.GetChild(i).gameObject.SetActive(true);
                    }
                }
                if (lostEnergy) {
                    // The emptied slot is the highest unlit index. Dropping from 3 to 2 with max 5
                    // gives 5 - 2 - 1 = 2, the slot that was lit at 3. Only this one slot is
                    // animated, even if energy fell by more than one.
                    int lostIndex = maxEnergy - currEnergy - 1;
                    float timeInSeconds = 0.2f;
                    // The loop above already set this slot to empty. The animation shows the
                    // sprite again, fades it over 0.1 s and runs the impact animation with 0.2 s,
                    // then OnFinished restores the empty icon and the sprite color. The sprite is
                    // chosen by the new value, so a drop from 4 to 3 animates the caution sprite.
                    if (currEnergy > 3) {
                        UISpriteFade targetImpact = fullContainer.GetChild(lostIndex).gameObject.SafeComponent<UISpriteFade>();
                        targetImpact.SetAnimationParams(timeInSeconds / 2, fullContainer.GetChild(lostIndex).gameObject);
                        targetImpact.Play();

                        fullContainer.GetChild(lostIndex).gameObject.SetActive(true);
                        UIImpactAnim lostEnergyImpact = fullContainer.GetChild(lostIndex).gameObject.SafeComponent<UIImpactAnim>();
                        lostEnergyImpact.SetAnimationParams(5, timeInSeconds, true, true, fullContainer.GetChild(lostIndex).gameObject);
                        lostEnergyImpact.OnFinished = () => {
                            fullContainer.GetChild(lostIndex).gameObject.SetActive(false);
                            cautionContainer.GetChild(lostIndex).gameObject.SetActive(false);
                            emptyContainer.GetChild(lostIndex).gameObject.SetActive(true);
                            targetImpact.ResetColor();
                        };
                        lostEnergyImpact.Play();
                    }
                    else {
                        UISpriteFade targetImpact = cautionContainer.GetChild(lostIndex).gameObject.SafeComponent<UISpriteFade>();
                        targetImpact.SetAnimationParams(timeInSeconds / 2, cautionContainer.GetChild(lostIndex).gameObject);
                        cautionContainer.GetChild(lostIndex).gameObject.SetActive(true);
                        targetImpact.Play();

                        UIImpactAnim lostEnergyImpact = cautionContainer.GetChild(lostIndex).gameObject.SafeComponent<UIImpactAnim>();
                        lostEnergyImpact.SetAnimationParams(5, timeInSeconds, true, true, cautionContainer.GetChild(lostIndex).gameObject);
                        lostEnergyImpact.OnFinished = () => {
                            fullContainer.GetChild(lostIndex).gameObject.SetActive(false);
                            cautionContainer.GetChild(lostIndex).gameObject.SetActive(false);
                            emptyContainer.GetChild(lostIndex).gameObject.SetActive(true);
                            targetImpact.ResetColor();
                        };
                        lostEnergyImpact.Play();
                    }
                }
            }

            else
            {
                // With no energy left, the slot rows are hidden and the refill timer text is shown
                // instead.
                fullContainer.gameObject.SetActive(false);
                emptyContainer.gameObject.SetActive(false);
                cautionContainer.gameObject.SetActive(false);
                energyCounter.gameObject.SetActive(true);
			
			}
            if (buyEnergyButton != null) {
                // The buy button is hidden only when energy is exactly at the maximum.
                buyEnergyButton.SetActive(!(currEnergy == maxEnergy));
            }
        }

		
	}

    void UpdateTimer() {
		// The text is rewritten only when the remaining seconds change. At zero or below, it shows
		// 00:00 every frame and previousSeconds is left as it was.
		long seconds = DailyChallengeController.GetTimeUntilNextEnergy();
		if (seconds <= 0) {
			if (energyCounter != null) {
				energyCounter.text = "00:00";
			}
			return;
		}
		if (seconds == previousSeconds) {
			return;
		}
		previousSeconds = seconds;

		long secs = seconds % 60;
		// Minutes wrap at 60, so 3725 seconds (1 h 2 min 5 s) displays as 02:05.
		long mins = seconds / 60 % 60;

		if (energyCounter != null) {
			energyCounter.text = mins.ToString("D2") + ":" + secs.ToString("D2");
		}
	}

	void OnClick() {
        // Opens the buy popup only while energy is below the maximum.
        if (DailyChallengeController.GetCurrentEnergy() < DailyChallengeController.GetMaxEnergy())
        {
            PopupLoader.Instance.GetPopup<NotEnoughEnergyPopup>((energy) => energy.ShowBuyPopup(), null);
        }
    }

	void ShowCounter() {
		energyCounter.gameObject.SetActive(true);
	}

	void HideCounter() {
		energyCounter.gameObject.SetActive(false);
	}
}
