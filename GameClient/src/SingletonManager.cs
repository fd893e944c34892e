/*
 * Takes registered managers through staged startup and then a shared update each frame. Each frame
 * it first finishes any pending scene load, then initializes at most one queued object. Only when
 * that queue is empty does it post-initialize one object per frame, and only when both queues are
 * empty does it call every updater. LateUpdate handles late initializers one per frame once both
 * queues are empty, and OnDestroy calls the destructors in registration order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using GameClient.Managers;
using GameClient.Loaders;

using UnityEngine.Purchasing;


namespace GameClient {
using Audio;

public class SingletonManager : MonoBehaviour {
    public static SingletonManager Instance { get; private set; }

	Queue<IInitializator> initializators;
	Queue<IPostInitializator> postInitializators;
	List<IUpdater> updaters;
	List<IDestructor> destructors;

	Queue<ILateInitializator> lateInitializators;

    void Awake() {
		if(Instance) {
            Destroy(gameObject);
        }
        else {
            Instance = this;
            initializators = new Queue<IInitializator>();
            postInitializators = new Queue<IPostInitializator>();
            updaters = new List<IUpdater>();
            destructors = new List<IDestructor>();

            lateInitializators = new Queue<ILateInitializator>();
		}
    }

    // Update is called once per frame
    void Update() {
        if(SceneLoader.Load) {
            SceneLoader.OnSceneLoaded();
        }
        
        // With three initializators and one post-initializator queued, updaters first run on the
        // fifth frame, so an object still waiting in either queue is never updated before it is
        // initialized.
        if(initializators.Count > 0) {
            initializators.Dequeue().Initialize();
        }
        else if(postInitializators.Count > 0) {
            postInitializators.Dequeue().PostInitialize();
        }
        else {
            for(int i = 0; i < updaters.Count; ++i) {
                updaters[i].Update();
            }
        }
    }

    void LateUpdate() {
        if(lateInitializators.Count > 0 && initializators.Count == 0 && postInitializators.Count == 0) {
            lateInitializators.Dequeue().LateInitialize();
        }
    }

    private void OnDestroy() {
        for(int i = 0; i < destructors.Count; ++i) {
            destructors[i].Destroy();
        }
    }

	/// <summary>
	/// Set object that should be initialized on next frame
	/// </summary>
	/// <param name="initializator">Object to be initialized</param>
	public static void AddInitializator(IInitializator initializator) {
        // Instance must already exist, so registering before this component's Awake throws.
        Instance.initializators.Enqueue(initializator);
    }
    public static void AddPostInitializator(IPostInitializator initializator) {
        Instance.postInitializators.Enqueue(initializator);
    }
    public static void AddUpdater(IUpdater updater) {
        Instance.updaters.Add(updater);
    }
    
    public static void AddLateInitializator(ILateInitializator initializator) {
        Instance.lateInitializators.Enqueue(initializator);
    }
    
    public static void AddDestructor(IDestructor destructor) {
        Instance.destructors.Add(destructor);
    }
}
}
