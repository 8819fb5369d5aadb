/*
 * Runs ThreadedJob instances on the thread pool and polls each one from Update on the main thread.
 * A job is dropped once its Update returns true.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Threading;

public class ThreadManager : MonoBehaviour {

    
    List<ThreadedJob> jobs = new List<ThreadedJob>();
    int maxThreadsAllowed = 3;

    void Start()
    {
        int currentMaxWorker = 0;
        int currentMaxIO = 0;

        ThreadPool.GetMaxThreads(out currentMaxWorker, out currentMaxIO);

        // Lowers the pool limits to three only when both current maxima are above three.
        if (currentMaxWorker > maxThreadsAllowed && currentMaxIO > maxThreadsAllowed)
        {
            ThreadPool.SetMaxThreads(maxThreadsAllowed, maxThreadsAllowed);
        }
    }

    public void AddJobToQueue(ThreadedJob job)
    {
        this.jobs.Add(job);        
        ThreadPool.QueueUserWorkItem(job.Run, null);
    }

    public bool IsAnyThreadRunning()
    {
        return this.jobs.Count > 0;
    }

    void Update()
    {
        for (int i = 0; i < jobs.Count; i++)
        {
            if (jobs[i] != null && jobs[i].Update())
                jobs.RemoveAt(i);
        }
    }

}
