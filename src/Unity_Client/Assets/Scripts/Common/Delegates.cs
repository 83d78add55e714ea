/*
 * Global delegate types for callbacks, predicates, same-type processing and pathfinding
 * completion.
 */
using UnityEngine;

public delegate void Callback();
public delegate void Callback<T>(T arg1);
public delegate void Callback<T, U>(T arg1, U arg2);
public delegate void Callback<T, U, V>(T arg1, U arg2, V arg3);

public delegate bool OnApplyHandler<T>(T obj);
public delegate void OnPathComplexDelegate(Pathfinding.Path path, Vector3 rotation, bool forceRotation, Ray ray);
public delegate T OnProcessHandler<T>(T obj);
