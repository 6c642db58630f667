/// <summary>
/// Void delegate types: one that takes an id string, and an EvtDelegate family taking zero to five
/// generic arguments.
/// </summary>
public delegate void DataValidateDelegate(string id);

public delegate void EvtDelegate();
public delegate void EvtDelegate<T1>(T1 arg1);
public delegate void EvtDelegate<T1, T2>(T1 arg1, T2 arg2);
public delegate void EvtDelegate<T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3);
public delegate void EvtDelegate<T1, T2, T3, T4>(T1 arg1, T2 arg2, T3 arg3, T4 arg4);
public delegate void EvtDelegate<T1, T2, T3, T4, T5>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5);
