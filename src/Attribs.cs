using UnityEngine;

//enum representing runtime vs creationTime use
public enum ActiveBuild
{
    All,
    OnlyInEditor,
    OnlyInGame
}
//enum representing runtime platform - android vs iOS vs PC
public enum ActivePlatform
{
    All,
    Android,
    iOS,
    PC
}
