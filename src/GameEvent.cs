using UnityEngine;

/*
 * These descendants of GameEvent will hold the data needed to execute
 * the event. GameEvents keeps track of which race/whatever is current.
 */
public class GameEvent {
    public AudioClip soundtrack;
}
public class AboutEvent : GameEvent {
}
public class StageLoadEvent : GameEvent {
    public string SceneName;
}
public class CutsceneEvent : GameEvent {
    public ViewNode firstNodeInChain;
}
public class StandingEvent : GameEvent {
}
public class BirdFightEvent : GameEvent {
}
public class PointStoreEvent : GameEvent {
    public CurrencyModel currencyModel;
    public PointStoreEvent(CurrencyModel _currencyModel) {
        currencyModel = _currencyModel;
    }
}
public class FightEvent : GameEvent {
    public string antagonistTag;
    public CurrencyModel protagonistCurrencyModel;
    public CurrencyModel antagonistCurrencyModel;
    public float difficulty;
}
