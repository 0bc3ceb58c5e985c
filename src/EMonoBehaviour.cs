using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// MonoBehaviour with cached rigidbody and collider accessors (Unity 5 dropped the built-in ones)
/// and coroutines that report back when they end.
/// </summary>
public class EMonoBehaviour : MonoBehaviour
{
    private Rigidbody _rigidbody;
    private Collider _collider;

    public new Rigidbody rigidbody
    {
        get
        {
            if (_rigidbody == null)
            {
                _rigidbody = GetComponent<Rigidbody>();
            }
            return _rigidbody;
        }
    }

    public new Collider collider
    {
        get
        {
            if (_collider == null)
            {
                _collider = GetComponent<Collider>();
            }
            return _collider;
        }
    }

    /// <summary>
    /// Runs the routine as a coroutine of this behaviour and calls onComplete when it ends. If the
    /// routine throws or is stopped, onComplete is not called.
    /// </summary>
    public Coroutine StartCoroutine(IEnumerator routine, Action onComplete)
    {
        return StartCoroutine(RunThenCall(routine, onComplete));
    }

    /// <summary>
    /// Like StartCoroutine(routine, onComplete), handing onComplete the last value the routine
    /// yielded that is a TResult (default when there was none).
    /// </summary>
    public Coroutine StartCoroutine<TResult>(IEnumerator routine, Action<TResult> onComplete)
    {
        return StartCoroutine(RunThenReport(routine, onComplete));
    }

    private IEnumerator RunThenCall(IEnumerator routine, Action onComplete)
    {
        yield return routine;
        if (onComplete != null)
        {
            onComplete();
        }
    }

    private IEnumerator RunThenReport<TResult>(IEnumerator routine, Action<TResult> onComplete)
    {
        TResult result = default(TResult);
        while (routine.MoveNext())
        {
            object current = routine.Current;
            if (current is TResult)
            {
                result = (TResult)current;
            }
            yield return current;
        }
        if (onComplete != null)
        {
            onComplete(result);
        }
    }
}
