/// <summary>
/// Parallel：可与其他事件同时进行；Exclusive：同一时间只允许一个排他事件运行。
/// </summary>
public enum SeaEventType { Parallel, Exclusive }
