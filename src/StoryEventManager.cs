/*
 * Passes event names to OnEvent subscribers; an event raised while nobody is subscribed is lost.
 */
using System;

/// <summary>
/// 剧情事件总线（常驻单例）：港口、市场、贵族等处发出事件名，订阅者（港口、剧情执行器）按名响应。
/// </summary>
public class StoryEventManager : PersistentSingleton<StoryEventManager>
{
    public event Action<string> OnEvent;

    public void TriggerEvent(string eventName) => OnEvent?.Invoke(eventName);
}
