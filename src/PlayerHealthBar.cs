/*
 * Eases a progress bar toward the player's health each frame, tinting it orange below 0.5 and red
 * below 0.3. While the bar still shows more than the current health, it also flashes toward dark
 * red.
 */
using UnityEngine;

public class PlayerHealthBar : MonoBehaviour
{
    /// <summary>
    /// The health bar to be updated when player takes damage.
    /// </summary>
    public UIProgressBar HealthBar;

    private PlayerHealth health;

    void Start()
    {
        this.health = PlayerManager.instance.playerHealth;
        this.HealthBar.value = this.health.Health;
    }

    void Update()
    {
        if (this.health != null &&
            this.HealthBar != null)
        {
            Color targetColor = Color.white;

            if (this.HealthBar.value < 0.5f)
            {
                targetColor = new Color(1, 0.5f, 0);
            }

            if (this.HealthBar.value < 0.3f)
            {
                targetColor = Color.red;
            }

            if (Mathf.Approximately(this.HealthBar.value, this.health.Health) == false)
            {
                // Closes a deltaTime-scaled share of the gap each frame, so the bar slides rather
                // than jumps.
                this.HealthBar.value = Mathf.Lerp(this.HealthBar.value, this.health.Health, Time.deltaTime * 2.0f);

                float difference = this.HealthBar.value - this.health.Health;
                // Color.Lerp clamps t, so a lag of 0.04 or more gives full dark red and a lag of
                // 0.02 gives halfway. When the bar is below health, t clamps to 0 and the plain
                // tint is used.
                Color blinkColor = Color.Lerp(targetColor, new Color(0.8f, 0, 0), difference * 25.0f);
                
                this.HealthBar.foregroundWidget.color = blinkColor;
            }
        }
    }
}
