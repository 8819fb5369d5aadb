using UnityEngine;
using System.Threading;

/// <summary>
/// This is a simple sample for Unity3D threading solution.
/// </summary>
public class ThreadedJob
{
    private bool _isDone = false;
    /// <summary>
    /// Lock object shared by the IsDone getter and setter, because Run sets the flag from another
    /// thread and Update reads it on the main thread.
    /// </summary>
    private object _handle = new object();
    public bool IsDone
    {
        get
        {
            bool tmp;
            lock (_handle)
                tmp = _isDone;
            return tmp;
        }
        set
        {
            lock (_handle)
                _isDone = value;
        }
    }

    /// <summary>
    /// Initialize method for your data. Will be executed on main thread. Not necessary to override.
    /// </summary>
    protected virtual void Initialize() { }

    /// <summary>
    /// This code will be executed inside a separate thread. USE NO UNITY OBJECT HERE.
    /// </summary>
    protected virtual void ThreadFunction() { }

    /// <summary>
    /// This will be executed inside the Unity Main Thread when your job completes like "ThreadFunction" is finished.
    /// Usually you would implement this function to do something with the calculated data from the thread.
    /// </summary>
    protected virtual void OnFinished() { }

    /// <summary>
    /// Your job will be executed through this method. Will be executed inside Unity's main thread.
    /// </summary>
    /// <returns> Returns true when ThreadFunction is done. OnFinished will be called inside this method</returns>
    public virtual bool Update()
    {
        // Update keeps returning true, and calls OnFinished again, on every call after the job is
        // done.
        if (IsDone)
        {
            OnFinished();
            return true;
        }
        return false;
    }

    /// <summary>
    /// The signature fits the ParameterizedThreadStart delegate. args is ignored, and IsDone is set
    /// only after ThreadFunction returns without throwing.
    /// </summary>
    public void Run(object args)
    {
        ThreadFunction();
        IsDone = true;
    }
}
