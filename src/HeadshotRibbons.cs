/*
 * Counts consecutive headshot kills and dispatches a ribbon event whose tier rises with the
 * streak. Any kill without a headshot resets the streak.
 */
using UnityEngine;

public class HeadshotRibbons: MonoBehaviour {
	const int basicCount = 0;
	const int goodCount = 5;
	const int awesomeCount = 10;
	int ribbonCounter;
	
	// Use this for initialization
	void Start () {
		ribbonCounter = 0;
		EvtBase<EvtDelegate>.Register("EnemyHeadshotKill",  OnHeadShot);
		EvtBase<EvtDelegate>.Register("EnemyKillWithoutHeadshot",  OnNormalKill);
	}
	
	void OnDestroy () {
		EvtBase<EvtDelegate>.Unregister("EnemyHeadshotKill",  OnHeadShot);
		EvtBase<EvtDelegate>.Unregister("EnemyKillWithoutHeadshot",  OnNormalKill);
	}
	
	void OnHeadShot() {
		ribbonCounter++;
		// A streak of 1–4 shows Basic, 5–9 shows Good, and 10 or more shows Awesome; for example,
		// the fifth headshot in a row gives Good.
		if(ribbonCounter >= awesomeCount){
			Evt.Dispatch("ShowHeadshotRibbonAwesome");
		}else if(ribbonCounter >= goodCount){
			Evt.Dispatch("ShowHeadshotRibbonGood");
		}else{
			Evt.Dispatch("ShowHeadshotRibbonBasic");
		}
	}
	
	void OnNormalKill() {
		ribbonCounter = 0;
	}
}
