/*
 * Holds one serializable story step, with the resolved character and the choice outcome kept only
 * at runtime.
 */
using UnityEngine;
using UnityEngine.Video;
using System.Collections.Generic;
using UnityEngine.Localization.Settings;
using System;

[System.Serializable]
public class StoryStep
{
    public string type;
    public string speakerId;
    public string text;

    /// <summary>
    /// This is filled at runtime and is not saved with the step.
    /// </summary>
    [System.NonSerialized]
    public CharacterInfo character; // 直接存角色对象！

    public string command;
    public string param;
    public string waitEvent;
    public List<string> choices;           // 选项的 key
    [System.NonSerialized]
    public bool choiceResult;   // 不要 serialize，运行时结果
}
