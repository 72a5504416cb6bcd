/*
 * A job that runs ThreadFunction on a worker thread. The main thread polls Update, or yields on
 * WaitFor in a coroutine, and OnFinished runs on the main thread once the work is done.
 */
using System.Collections;
using System.Threading;
using UnityEngine;

public class ThreadedJob
{
	private bool isDone = false;
	private object handle = new object();
	private Thread thread = null;

	private bool IsDone
	{
		get
		{
			lock (handle)
			{
				return isDone;
			}
		}
		set
		{
			lock (handle)
			{
				isDone = value;
			}
		}
	}

	public virtual void Start()
	{
		IsDone = false;
		thread = new Thread(Run);
		thread.Start();
	}

	/// <summary>
	/// The work; runs on the worker thread, so it must not touch engine objects.
	/// </summary>
	protected virtual void ThreadFunction()
	{
	}

	/// <summary>
	/// Runs on the main thread, from Update, once ThreadFunction has returned.
	/// </summary>
	protected virtual void OnFinished()
	{
	}

	/// <summary>
	/// True once the job is done, after OnFinished has run.
	/// </summary>
	public virtual bool Update()
	{
		if (IsDone)
		{
			OnFinished();
			return true;
		}
		return false;
	}

	public IEnumerator WaitFor()
	{
		while (!Update())
		{
			yield return null;
		}
	}

	private void Run()
	{
		try
		{
			ThreadFunction();
		}
		catch (System.Exception e)
		{
			if (Debug.isDebugBuild) Debug.LogException(e);
		}
		IsDone = true;
	}
}
