/*
 * Replays the last started shooting-range mission's hits as bullet holes on a target, then
 * triggers the animator's "ShowDecision". For every even-indexed hit the coroutine places a hole,
 * plays particles, a short shake and the current weapon's first shoot sound. It also writes
 * running score and reward values to the labels, then waits 0.06 s. After the loop it writes the
 * exact totals, waits one second and fires the trigger.
 */
using System.Linq;
using UnityEngine;
using System.Collections;

public class TargetHolesAnimation : MonoBehaviour
{
    [SerializeField] private GameObject holePrefab;
    [SerializeField] private Animator mainAnimator;

    private const float TIME_BEETWEEN_HOLES = 0.06f;
    private const float SHAKE_ANGLE = 9.0f;

    public void AnimateTarget(UILabel scoreLabel, UILabel rewardLabel, int score,
                              int reward, ShootingRangeLeaderboardScoreView.Score.ScoreFormatting formatting)
    {
        // ToArray copies the hit positions now, so hits recorded after this call are not animated.
        StartCoroutine(AnimateHolesCor(ShootingRangeMissionBehaviour.LastStartedMission
                                                                    .RecordedHits
                                                                    .Select(x => x.hitPosition)
                                                                    .ToArray(),
                                                                    scoreLabel,
                                                                    rewardLabel,
                                                                    score,
                                                                    reward,
                                                                    formatting));
    }

    private IEnumerator AnimateHolesCor(Vector2[] holePositions, UILabel scoreLabel, 
                                        UILabel rewardLabel, int score, int reward,
            ShootingRangeLeaderboardScoreView.Score.ScoreFormatting formatting)
    {
        // Each call adds another AudioSource component to this object.
        var audio = gameObject.AddComponent<AudioSource>();
        int hitIndex = 0;

        foreach (var holePos in holePositions)
        {
            // Only even indices get a hole: with 5 hits, holes appear for 0, 2 and 4, while odd
            // hits only advance the index.
            if (hitIndex % 2 == 0)
            {
                // Maps x to -160..160 and y to -250..250: (0, 0) goes to (-160, -250), (1, 1) to
                // (160, 250), and (0.5, 0.5) to the centre.
                var recalculatedHolePos = new Vector2((holePos.x * 320.0f) - 160.0f, (holePos.y * 500.0f) - 250.0f);
                var hole = Object.Instantiate(holePrefab) as GameObject;

                hole.transform.parent = transform;
                hole.transform.localScale = Vector3.one;
                hole.transform.localPosition = recalculatedHolePos;
                // A random spin about Z makes the holes look different from one another.
                hole.transform.Rotate(new Vector3(0.0f, 0.0f, Random.Range(0.0f, 360.0f)));
                GetComponentInChildren<ParticleSystem>().Play();
                StartCoroutine(ShakeTarget());
                audio.PlayOneShot(UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon.CurrentWeaponSounds.shootSounds[0]);
                // Integer division comes first: score 1000 over 8 hits is 125 per hit, so index 4
                // shows 500. Index 0 always shows 0, and the remainder of an uneven split is
                // dropped until the totals are written below.
                int partialScore = (score / holePositions.Length) * hitIndex;
                int partialReward = (reward / holePositions.Length) * hitIndex;

                if (formatting == ShootingRangeLeaderboardScoreView.Score.ScoreFormatting.points)
                {
                    scoreLabel.text = partialScore.ToString();
                    rewardLabel.text = partialReward.ToString();
                }
                else
                {
                    scoreLabel.text = ShootingRangeLeaderboardScoreView.FormatTimeScore(partialScore);
                    rewardLabel.text = partialReward.ToString();
                }

                yield return new WaitForSeconds(TIME_BEETWEEN_HOLES);
            }

            hitIndex++;
        }

        // The exact totals replace the rounded running values.
        if (formatting == ShootingRangeLeaderboardScoreView.Score.ScoreFormatting.points)
        {
            scoreLabel.text = score.ToString();
            rewardLabel.text = reward.ToString();
        }
        else
        {
            scoreLabel.text = ShootingRangeLeaderboardScoreView.FormatTimeScore(score);                                             
            rewardLabel.text = reward.ToString();
        }

        yield return new WaitForSeconds(1.0f);

        mainAnimator.SetTrigger("ShowDecision");
    }

    private IEnumerator ShakeTarget()
    {
        // Tilts the target 9 degrees about X for 0.03 s, then restores the rotation it had when
        // the shake began.
        Quaternion targetRot = Quaternion.Euler(SHAKE_ANGLE, 0.0f, 0.0f);
        Quaternion startRot = this.transform.localRotation;

        this.transform.localRotation = targetRot;
        yield return new WaitForSeconds(0.03f);
        this.transform.localRotation = startRot;
        yield return new WaitForSeconds(0.03f);
    }
}
