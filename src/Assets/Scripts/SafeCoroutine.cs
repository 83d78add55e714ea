/*
 * Wraps an enumerator so that an exception thrown while advancing it is logged and ends the
 * iteration.
 */
using System.Collections;
using UnityEngine;

public class SafeCoroutine
{
    public Coroutine coroutine;

    public IEnumerator InternalRoutine(IEnumerator coroutine)
    {
        while (true)
        {
            try
            {
                // MoveNext sits inside the try while yield return stays outside, because C#
                // forbids yield return in a try that has a catch.
                if (coroutine.MoveNext() == false)
                {
                    yield break;
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                yield break;
            }
            yield return coroutine.Current;
        }
    }
}
