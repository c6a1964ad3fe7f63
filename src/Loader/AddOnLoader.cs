using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using PelviMex.AddOn;
using PelviMex.AddOn.Adapter;

namespace PelviMex.Loader
{
    /// <summary>
    /// Discovers singleton add-on types in assemblies, creates one instance of each once every goal
    /// it depends on is complete, and tracks instances by adapter, by instance and by
    /// process-unique id.
    /// </summary>
    internal sealed class AddOnLoader : IAddOnLoader
    {
        internal static readonly AddOnLoader Instance = new AddOnLoader();

        private readonly Dictionary<IGoal,Type> logicalCategoryTypeForGoal =
                         new Dictionary<IGoal,Type>();

        // This should effectively; always be true.  (but the code supports false enough to allow for future change if
        // needed)
        // The thought behind this variable's value is that as the system grows in the number of subscribers to goal
        // completed; it may be worth moving in a direction to keep the call in the "completer", to reduce the number of
        // active threads, and keep each thread's wait/cpu time at a higher duty cycle for the sake of efficiency/performance.
        // Someday this may be prudent to put into some configuration options for the application; but it is exceedingly
        // unlikely that a concrete reason for using "false" in a buildable configuration will emerge.
        private readonly bool useThreadPoolForInvokingDeferredOnGoalCompleteds = true;
        private readonly bool useThreadPoolForOnCompletedForLoop;

        private readonly Dictionary<IGoal, List<SingletonAddOnInfo>> addOnsDependentOnGoal =
                         new Dictionary<IGoal, List<SingletonAddOnInfo>>();
        private readonly Dictionary<ITypeProvider,SingletonAddOnInfo> addOnInfoByInstanceExternal =
                         new Dictionary<ITypeProvider,SingletonAddOnInfo>();
        private readonly Dictionary<ISingleton,SingletonAddOnInfo> addOnInfoByAddOn =
                         new Dictionary<ISingleton,SingletonAddOnInfo>();
        private readonly Dictionary<string,SingletonAddOnInfo> addOnInfoById =
                         new Dictionary<string,SingletonAddOnInfo>();
        private readonly Dictionary<IGoal,bool> queuedGoalCompletion =
                         new Dictionary<IGoal,bool>();

        public AddOnLoader() : base() {
        }

        /// <summary>
        /// Constructs the add-on through its public parameterless constructor, attaches it to its
        /// host, and registers it. It returns false, leaving the info with no instance, when
        /// construction fails, when SetHost refuses or throws, or when the object is not an
        /// ISingleton.
        /// </summary>
        private bool TryCreateSingletonInstance(SingletonAddOnInfo singletonAddOnInfo) {
            Type addonType = singletonAddOnInfo.Type;
            ConstructorInfo addonConstructor = addonType.GetConstructor(new Type[0]);
            if( addonConstructor == null ) {
                Log.Error( "The addon ConstructorInfo was null" );
                return false;
            }

            // create the singleton instance
            object instance = null; // this var is to make C# happy in the UI case below
            // Types marked CreateOnUIThread are constructed through a UI-thread invoke. On that
            // path the constructor call is not wrapped in the try below, so its exceptions
            // propagate to the caller.
            if( ( addonType.GetCustomAttributes( typeof(CreateOnUIThreadAttribute), false ).Length != 0 ) &&
                Core.Instance.UISynchronization.IsCurrentThreadNotTheUIThread ) {
                Core.Instance.UISynchronization.Invoke( () => { instance = addonConstructor.Invoke( null ); } );
            } else {
                try {
                    instance = addonConstructor.Invoke( null );
                }
                catch( Exception x ) {
                    Log.Error( "AddOn instance construction failed for " +
                               "AddOn Type.AssemblyQualifiedName:" + singletonAddOnInfo.Type.AssemblyQualifiedName +
                               "\n" + x.ToString() );
                    return false;
                }
            }

            // This throws instead of returning false, so a Singleton-attributed type that is not
            // an ISingleton makes the caller fail.
            AssertLogThrow( !( instance is ISingleton ), "Type is attributed with Singleton, but does not implement ISingleton.",
                            singletonAddOnInfo );
            var singleton = instance as ISingleton;
            if( singleton == null ) {
                Log.Error( "The addon is not an ISingleton!" );
                return false;
            }

            // We set the attach the addon instance to the hosting IHost
            // Any entrypoint hooking for the addon's first level of dependency injection is done at this step
            bool addOnLoading = false;
            try {
                singletonAddOnInfo.SetAddOnInstances( singleton );
                // SetHost returning false means the add-on declined to load. An exception from
                // SetHost is logged and handled the same way.
                addOnLoading = singleton.SetHost( singletonAddOnInfo );
            }
            catch( Exception ) {
                Log.Error( "AddOn instance SetHost call failed for; " +
                           "AddOn Type.AssemblyQualifiedName:" + singletonAddOnInfo.Type.AssemblyQualifiedName );
            }

            IContextUniqueIdentification cuid = singletonAddOnInfo.Adapter.ProvideType<IContextUniqueIdentification>();

            if( !addOnLoading ) {
                Core.Instance.DataRedistributor.SubmitData( new TriggerInfo( cuid, "AddOnRejectedLoading", false ) );
                // A rejected add-on is disposed and its instance, adapter and proxy are cleared.
                // Because Instance is null afterwards, callers treat the add-on as not loaded.
                singletonAddOnInfo.ClearAddOnInstances();

                return false;
            }

            // The add-on is registered under its own lock. Registration also runs the observers
            // waiting for this id.
            lock( singletonAddOnInfo ) {
                NoteNewSingletonAddOnInfo( singletonAddOnInfo );
            }

            // This is a trigger id not an event to prevent an exception from being thrown upon save to the eventstore
            if( singletonAddOnInfo.Adapter.ProvideType<IActionItem>() == null ) {
                Core.Instance.DataRedistributor.SubmitData( new TriggerInfo( cuid, "NonAlertAddOn", true ) );
            }

            return true;
        }

        /// <summary>
        /// This method should only be called when proper coordinator support exists to help ensure that no addons can
        /// possibly be using the instances currently being replaced.  The rules specified in the prototyping documentation
        /// must also be enforced in this method.  These rules include:
        /// - The replacement addon must be loadable in the same context as the original addon; meaning that the discovery/loading
        ///   of the replacement addon is not delayed because it is determined to be something you want to replace the
        ///   original addon. Instatiating the replaceed addon may be delayed; but it must happen at some point in the
        ///   exact same modes as the established ways for the original addon to be instatiated.
        /// - The complete goals used by the replacement addon must exactly match those used by the original, and further,
        ///   the replacement may not be loaded until the complete goals of the original addon are in a misssing_stage
        ///   and completed state. -- It is not disallowed to try to have a delay greater than that just discussed, and
        ///   future developoers may want to speed up the replacement process by being more aggressivley flexible than
        ///   the system currently provides OOTB.  However, it would require a lot of work to get right, and does not
        ///   seem to be desierabble at this point -- Why add that complexity when we haven't established a requirement
        ///   to be able to replace an addon quickly.  Extra complexity results in less stability.
        /// - proxied mode cannot be changed by a replacement addon.
        /// </summary>
        /// <param name="addOnInfo"></param>
        private void RecreateInstance(SingletonAddOnInfo addOnInfo) {
            ITypeProvider originalTypeProvider = addOnInfo.Adapter;
            ITypeProvider originalProxy = addOnInfo.Proxy;
            ISingleton originalSingleton = addOnInfo.Instance;

            // allow recreate to try to add a new instance back for the existing addOnInfo
            addOnInfo.Adapter = null;
            // The old instance is taken out of the instance index before creating the new one.
            // Otherwise both instances would map to this same info.
            addOnInfo.Instance = null;
            lock( addOnInfoByAddOn ) {
                addOnInfoByAddOn.Remove( originalSingleton );
            }

            bool successfulAdapterRecreate = TryCreateSingletonInstance( addOnInfo );

            // When the new instance was not created, the original is restored below.
            if( addOnInfo.Instance == null ) {
                Log.Error( "The addon claims successful replacement, but has no Instance defined" );
                successfulAdapterRecreate = false;
            }

            ProxiedAddOnAdapter replacedProxy = null;
            if( successfulAdapterRecreate ) {
                try {
                    // AssertLogThrow throws when its condition is true. Inside this try every such
                    // throw turns into a failed swap that rolls back to the original.
                    AssertLogThrow( addOnInfo.Instance.ObservationMode,
                                    "Replacement addon instances not allowed to be in observation mode", addOnInfo );
                    if( addOnInfo.Instance is IView ) {
                        IView oldView = originalSingleton as IView;
                        AssertLogThrow( oldView == null,
                                        "Replacement addon instance is an IView, but replaced addon is not", addOnInfo );

                        IView newView = addOnInfo.Instance as IView;
                        AssertLogThrow( oldView.OmitFromLayout != newView.OmitFromLayout,
                                        "Replacement addon instance needs to match layout inclusion/exclusion of original", addOnInfo );
                    }

                    replacedProxy = addOnInfo.Proxy as ProxiedAddOnAdapter;
                    AssertLogThrow(
                        replacedProxy == null,
                        "Existing addon info proxy is not of exepcted type", addOnInfo );
                }
                catch( Exception e ) {
                    successfulAdapterRecreate = false;
                    Log.Error( "Exception supressed in RecreateInstance: " + e );
                }
            }

            // Only a proxied add-on can be swapped in place. The proxy is redirected to the new
            // adapter before the original is disposed, so proxy holders never see a disposed
            // target.
            if( successfulAdapterRecreate && ( replacedProxy != null ) ) {
                replacedProxy.UpdateAdapter( addOnInfo.Adapter );
                addOnInfo.Instance.OnAfterLoaded();

                originalSingleton.Dispose();
            } else {
                ISingleton rejectedSingleton = addOnInfo.Instance;
                addOnInfo.Adapter = originalTypeProvider;
                addOnInfo.Proxy = originalProxy;
                addOnInfo.Instance = originalSingleton;
                lock( addOnInfoByAddOn ) {
                    if( rejectedSingleton != null ) {addOnInfoByAddOn.Remove( rejectedSingleton );}
                    addOnInfoByAddOn.Add( originalSingleton, addOnInfo );
                }
                if( rejectedSingleton != null ) {rejectedSingleton.Dispose();}
            }
        }

        /// <summary>
        /// Indexes the info by instance, by external provider (the proxy when valid, otherwise the
        /// adapter) and by process-unique id, then calls the observers waiting for that id.
        /// </summary>
        private void NoteNewSingletonAddOnInfo(SingletonAddOnInfo singletonAddOnInfo) {
            ITypeProvider instanceExternal = singletonAddOnInfo.InstanceExternal;

            lock( addOnInfoByAddOn ) {
                addOnInfoByAddOn[singletonAddOnInfo.Instance] = singletonAddOnInfo;
            }

            lock( addOnInfoByInstanceExternal ) {
                addOnInfoByInstanceExternal[instanceExternal] = singletonAddOnInfo;
            }

            var pid = instanceExternal.ProvideType<IProcessUniqueIdentification>();
            lock( addOnInfoById ) {
                addOnInfoById[pid.Id] = singletonAddOnInfo;
            }

            ExecuteLoadedObservers( pid );
        }

        public event AddOnLoadedEventHandler AddOnLoaded;

        public List<IProcessUniqueIdentification> GetAllLoadedAddonIds() {
            lock( addOnInfoById ) {
                return addOnInfoById.Where( addon => addon.Value.Instance != null )
                                    .Select( addon => new StringToIProcessUniqueIdentification( addon.Key ) )
                                    .Cast<IProcessUniqueIdentification>().ToList();
            }
        }

        /// <summary>
        /// First pass over an assembly: records metadata for each Singleton-attributed exported
        /// type. Exceptions for a single type are swallowed so the other types still load.
        /// </summary>
        internal void LoadMetadataFromAssembly(AssemblyLoader.AssemblyInfo assemblyInfo) {
            foreach( Type type in assemblyInfo.Assembly.GetExportedTypes() ) {
                try {
                    if( !HasSingletonAttribute( type ) ) {continue;}

                    string pid = MissingInterfaceHandler2.Get<IProcessUniqueIdentification>( type ).Id;
                    string version = GetVersionAttributeValueForType( type );

                    if( addOnPUIDsToSkipLoading != null && addOnPUIDsToSkipLoading.Contains( pid ) ) {continue;}

                    SingletonAddOnInfo singletonAddOnInfo = null;
                    // After the first pass, a type whose id is already known only updates the
                    // existing info, and only when the version rules allow it. A known id is never
                    // added a second time.
                    if( isFirstPassMetadataLoadingComplete ) {
                        lock( addOnInfoById ) {
                            addOnInfoById.TryGetValue( pid, out singletonAddOnInfo );
                        }

                        if( singletonAddOnInfo != null ) {
                            lock( singletonAddOnInfo ) {
                                if( VersionRulesAllowProxying( version, singletonAddOnInfo.Version ) ) {
                                    singletonAddOnInfo.UpdateMetadata(
                                        assemblyInfo, type,
                                        GoalsFromDependenciesAttributes( type.GetCustomAttributes( typeof(DependenciesAttribute), false ), false,
                                                                         singletonAddOnInfo ).ToList() );
                                    if( assemblyInfo.HasCachedTypeInfoForFullName( type.FullName ) ) {
                                        assemblyInfo.UpdateCachedTypeInfoByFullTypeName( type.FullName, singletonAddOnInfo );
                                    } else {
                                        assemblyInfo.CacheTypeInfoByFullTypeName( type.FullName, singletonAddOnInfo );
                                    }
                                }
                            }
                        }
                    }
                    // A known id with a version that is too low is skipped silently.
                    if( singletonAddOnInfo != null ) {continue;}

                    singletonAddOnInfo = new SingletonAddOnInfo( assemblyInfo, type, null, null, null );
                    singletonAddOnInfo.GoalsDependentOn = GoalsFromDependenciesAttributes( type.GetCustomAttributes( typeof(DependenciesAttribute), false ), false, singletonAddOnInfo ).ToList();

                    lock( addOnInfoById ) {
                        addOnInfoById.Add( pid, singletonAddOnInfo );
                    }

                    assemblyInfo.CacheTypeInfoByFullTypeName( type.FullName, singletonAddOnInfo );
                }
                catch( Exception x ) {
                    Log.Error( "AddOn metadata could not be read for " +
                               "AddOn Type.AssemblyQualifiedName:" + type.AssemblyQualifiedName + "\n" + x );
                }
            }
        }

        /// <summary>
        /// A missing current version always allows the update, and a missing new version never
        /// does. Otherwise versions of numbers ("2", "1.10") are compared numerically, so "10"
        /// sorts above "9", and other versions as culture strings.
        /// </summary>
        private static bool VersionRulesAllowProxying(string potentialAddOnVersion, string currentVersion) {
            if( currentVersion == null ) {return true;}
            if( potentialAddOnVersion == null ) {return false;}
            if( potentialAddOnVersion == currentVersion ) {return true;}
            Version potential, current; // ".0" lets a single number parse as a version
            if( Version.TryParse( potentialAddOnVersion + ".0", out potential ) && Version.TryParse( currentVersion + ".0", out current ) ) {
                return potential > current;
            }
            return ( potentialAddOnVersion.CompareTo( currentVersion ) > 0 );
        }

        bool isFirstPassMetadataLoadingComplete = false;
        List<string> addOnPUIDsToSkipLoading;

        /// <summary>
        /// Second pass: each cached add-on either waits on its incomplete goals, is created now, or
        /// replaces an existing proxied instance.
        /// </summary>
        internal void LoadAddonsFromAssembly(AssemblyLoader.AssemblyInfo assemblyInfo) {
            isFirstPassMetadataLoadingComplete = true;
            foreach( AssemblyLoader.TypeInfo typeInfo in assemblyInfo.CachedTypeInfo ) {
                if( typeInfo is SingletonAddOnInfo ) {
                    var singletonAddOnInfo = typeInfo as SingletonAddOnInfo;

                    lock( singletonAddOnInfo ) {
                        List<IGoal> incompleteGoals =
                            singletonAddOnInfo.IncompleteGoals;

                        // our data has it not yet loaded into the system
                        if( incompleteGoals.Count > 0 ) {
                            // An info whose metadata is in sync subscribes to each incomplete
                            // goal. An updated info only checks that its goals match the ones the
                            // current instance waits on, in the same order, and subscribes to
                            // nothing new.
                            if( singletonAddOnInfo.AreMetadataAndInstanceInSync ) {
                                lock( addOnsDependentOnGoal ) {
                                    foreach( IGoal incompleteGoal in incompleteGoals ) {
                                        singletonAddOnInfo.IncompleteGoalsDependentOn.Add( incompleteGoal );
                                        HandleIncompleteGoalForAddOn( incompleteGoal, singletonAddOnInfo, null );
                                    }
                                }
                            } else {
                                // this code errors out if we find a new goal among our dependencies
                                // because the rules that finish loading are designed to reject addons with new
                                // depenedencies when that addon is a replacement
                                // since we may want it to be a little more flexible in the future, 
                                // we at least check that we don't accidentally change order.
                                for( int i = 0; i < incompleteGoals.Count; i++ ) {
                                    if( ( singletonAddOnInfo.IncompleteGoalsDependentOn.Count <= i )
                                        || ( incompleteGoals[i] != singletonAddOnInfo.IncompleteGoalsDependentOn[i] ) ) {
                                        Log.Error( "Replacement addon instance's incomplete goals do not match those of current instance; " +
                                                   "AddOn Type.AssemblyQualifiedName:" + singletonAddOnInfo.Type.AssemblyQualifiedName );
                                    }
                                }
                            }
                            continue;
                        }

                        // our data was already loaded into the singleton
                        if( singletonAddOnInfo.AreMetadataAndInstanceInSync ) {
                            // In-sync info with every goal complete: the add-on is created
                            // immediately.
                            TryCreateSingletonInstance( singletonAddOnInfo );

                            if( singletonAddOnInfo.Instance == null ) continue;

                            ProcessSingletonObservationMode( singletonAddOnInfo, null );
                            continue;
                        }

                        // we support a new addonInfo being discovered for an existing singletonAddOnInfo when the singletonAddOnInfo
                        // is the proper proxy for that instance -- but not every addon supports proxy'ing
                        if( singletonAddOnInfo.ProxyIsValid ) {
                            RecreateInstance( singletonAddOnInfo );
                            continue;
                        }

                        // Okay, it's time to admit defeat.
                        // We get here because the greater than version number discovered is not a
                        // proxied addon and therefore not a truely reloadable addon.
                        Log.Error( "Disallowed attempt to re-create non-proxied addon; " +
                                   "AddOn Type.AssemblyQualifiedName:" + singletonAddOnInfo.Type.AssemblyQualifiedName );
                    }
                }
            }
        }

        /// <summary>
        /// Enables lazy hooking for for the incomplete goal such that addon's state can still be appropriately managed.
        /// </summary>
        /// <param name="goal">Uncompleted Goal.</param>
        /// <param name="singletonAddOnInfo">SingletonAddOnInfo that has the unsatisfied goal.</param>
        /// <param name="addOnLoadedHandler">Handler deferred until the addon is loaded; may be null.</param>
        private void HandleIncompleteGoalForAddOn(IGoal goal, SingletonAddOnInfo singletonAddOnInfo,
                                                  AddOnLoadedEventHandler addOnLoadedHandler) {
            if( addOnLoadedHandler != null ) {
                singletonAddOnInfo.DeferLoadedEvent( addOnLoadedHandler );
            }

            // hook our potential addon's hook into the event with somebody who will determine the
            // appropriate effect, given the current singleton's management rules.
            if( !addOnsDependentOnGoal.ContainsKey( goal ) ) {
                addOnsDependentOnGoal[goal] = new List<SingletonAddOnInfo>{ singletonAddOnInfo };
            } else {
                var addOnsDependentOnGoalLocal = addOnsDependentOnGoal[goal];
                if( false == addOnsDependentOnGoalLocal.Contains(singletonAddOnInfo) ) {
                    addOnsDependentOnGoalLocal.Add( singletonAddOnInfo );
                }
            }

            // When IfNotCompleteSubscribe returns true, the goal completed since the caller listed
            // it as incomplete and no subscription exists, so OnGoalCompleted is called for it
            // here. Without this call the add-on would wait for a completion event that never
            // fires. It runs on the pool, as a completion event's handler would: once the caller,
            // still adding the add-on's other goals, releases its locks.
            if( goal.IfNotCompleteSubscribe( OnGoalCompleted ) ) {
                ThreadPool.QueueUserWorkItem( a => OnGoalCompleted( goal ) );
            }
        }

        private void OnGoalCompleted(IGoal completedGoal) {
            // When called on the UI thread, the work is requeued to the thread pool and this call
            // returns. queuedGoalCompletion keeps repeated completions of one goal from queueing
            // more than one work item.
            if(!Core.Instance.UISynchronization.IsCurrentThreadNotTheUIThread) {
                lock(queuedGoalCompletion) {
                    if(queuedGoalCompletion.ContainsKey(completedGoal)) {return;}

                    queuedGoalCompletion.Add(completedGoal, false);
                    ThreadPool.QueueUserWorkItem(a => OnGoalCompleted(completedGoal));
                }
                return;
            }
            // Once application exit has begun, goal completions no longer create or notify
            // add-ons.
            if (GoalBase<ApplicationExitInitiated>.Instance.IsComplete) {return;}

            lock(queuedGoalCompletion) {
                if(queuedGoalCompletion.ContainsKey(completedGoal)) {queuedGoalCompletion[completedGoal] = true;}
            }

            // Normally this will return null.  This null/emptyness can be because the goal completed before it could even be subscribed; 
            //    or the goal does not have associated things to signal completion.
            IList<SingletonAddOnInfo> addOnInfosWithIncompleteGoal = null;
            // The dependent list is removed under the lock before the add-ons are handled. A
            // second completion of the same goal then finds no entry and does nothing.
            lock( addOnsDependentOnGoal ) {
                if( addOnsDependentOnGoal.ContainsKey( completedGoal ) ) {
                    addOnInfosWithIncompleteGoal = addOnsDependentOnGoal[completedGoal];
                    addOnsDependentOnGoal.Remove( completedGoal );
                }
                completedGoal.Completed -= OnGoalCompleted;
            }

            // create a closure for whether or not to thread off, so we don't have to 
            // create a conditional for those different contexts below.
            var incompleteGoalsInvocation = new WaitCallback( obj => HandleIncompleteGoals( completedGoal, obj ) );

            if( addOnInfosWithIncompleteGoal != null ) {
                if( useThreadPoolForOnCompletedForLoop ) {
                    foreach( SingletonAddOnInfo dependentAddonInfo in addOnInfosWithIncompleteGoal ) {
                        ThreadPool.QueueUserWorkItem( incompleteGoalsInvocation, dependentAddonInfo );
                    }
                } else {
                    foreach( var dependentAddonInfo in addOnInfosWithIncompleteGoal ) {
                        incompleteGoalsInvocation( dependentAddonInfo );
                    }
                }
            }
			
            // Only category goals carry a logical category. Its FinishLoading runs after the
            // dependent add-ons have been dispatched, which may be on pool threads that have not
            // finished yet.
            if (!(completedGoal is ICategoryGoal)) {return;}
            ICategory logicalCategory = ((ICategoryGoal) completedGoal).Category;
			
            if( logicalCategory == null ) {return;}
            Core.Instance.LogicalCategories.FinishLoading( MissingInterfaceHandler2.Get<IProcessUniqueIdentification>( logicalCategory ) );
        }

        /// <summary>
        /// This method is the primary handler for stage stransition with respect to singleton addons.  Given a goal's competion,
        /// we see if there are singletons dependent (as dictated by their IDistributedCollection) availability
        /// in that information being made available.  In the event that the goal is in fact the last goal required by
        /// the singleton addon, we move it into its native state defined by the host.
        /// </summary>
        /// <param name="completedGoal"></param>
        /// <param name="obj"></param>
        private void HandleIncompleteGoals(IGoal completedGoal, Object obj) {
            SingletonAddOnInfo singletonAddOnInfo = obj as SingletonAddOnInfo;
            if( singletonAddOnInfo == null ) {
                Log.Error( "Addon is not a SingletonAddOnInfo" );
                return;
            }
				
            // If this addon's needs are met, then we need to share that acknowledgement with it.
            // Once all of its needs are met, then we can give it the go-ahead to start processing.
            lock (singletonAddOnInfo) {
                // All copies of the completed goal are removed, so a goal listed twice among an
                // add-on's dependencies is cleared in one pass.
                singletonAddOnInfo.IncompleteGoalsDependentOn.RemoveAll(g => g == completedGoal);

                //////////// Auto Move to Category Goal Completed /////////
                // We can move the completion to the category goal.
                // Its Requirements then get managed along this same code path.
                // We don't keep anything around to look for the singleton goal because we don't know if it is connected to the category goal.
                // We can't know if it is connected to the category goal at the same time as the singleton depends
                // upon a primary category goal because the prototype autostarting system would not work then with
                // our rule that it has to setup for a category when that category begins loading.
                List<IGoal> goalsDependentOnCategoryImpl = new List<IGoal>();
                // The category-goal scan runs only when the completed goal is itself a
                // logical-category goal. Otherwise goalsDependentOnCategoryImpl stays empty.
                lock (logicalCategoryTypeForGoal) {
                    if (logicalCategoryTypeForGoal.ContainsKey(completedGoal)) {
                        foreach (var incompleteGoalDependedUpon in singletonAddOnInfo.IncompleteGoalsDependentOn) {
                            if (logicalCategoryTypeForGoal.ContainsKey(incompleteGoalDependedUpon)) {
                                goalsDependentOnCategoryImpl.Add(incompleteGoalDependedUpon);
                            }
                        }
                    }
                }

                // The pruning runs only when more than one remaining goal is a logical-category
                // goal. With exactly one, the add-on keeps waiting on it.
                if (goalsDependentOnCategoryImpl.Count > 1) {
                    foreach (var depOnCategoryImplGoal in goalsDependentOnCategoryImpl) {
                        singletonAddOnInfo.IncompleteGoalsDependentOn.Remove(depOnCategoryImplGoal);
                    }

                    lock (addOnsDependentOnGoal) {
                        foreach (var depOnCategoryImplGoal in goalsDependentOnCategoryImpl) {
                            // A goal's entry is gone once its own completion removed it.
                            if (!addOnsDependentOnGoal.ContainsKey(depOnCategoryImplGoal)) {continue;}
                            addOnsDependentOnGoal[depOnCategoryImplGoal].Remove(singletonAddOnInfo);
                            if (addOnsDependentOnGoal[depOnCategoryImplGoal].Count == 0) {
                                addOnsDependentOnGoal.Remove(depOnCategoryImplGoal);
                                depOnCategoryImplGoal.Completed -= OnGoalCompleted;
                            }
                        }
                    }
                }

                //////////// Workflow for all incompleteness met /////////
                if (singletonAddOnInfo.IncompleteGoalsDependentOn.Count <= 0) {
                    if (singletonAddOnInfo.Instance == null) {
                        if (!TryCreateSingletonInstance(singletonAddOnInfo)) return; // no need to adjust the observatin mode because of the throw we are running into

                        ProcessSingletonObservationMode(singletonAddOnInfo, null);
                    } else {
                        List<DeferredMethodInvocation> deferreds = singletonAddOnInfo.OnCurrentGoalCompleted;
                        // The list is swapped for a new one before the deferred calls run.
                        // Invocations deferred while these run go into the new list and are not
                        // lost or run twice.
                        singletonAddOnInfo.OnCurrentGoalCompleted = new List<DeferredMethodInvocation>();
                        var deferredInvocations = new WaitCallback(a => {
                            foreach (DeferredMethodInvocation deferred in deferreds) {
                                deferred.MethodInfo.Invoke(deferred.Instance, deferred.MethodArgs);
                            }
                        });

                        // The deferred calls run on a pool thread while this method still holds
                        // the add-on info's lock, so they must not wait on work that needs that
                        // lock on this thread.
                        if (useThreadPoolForInvokingDeferredOnGoalCompleteds) ThreadPool.QueueUserWorkItem(deferredInvocations);
                        else deferredInvocations.Invoke(null);
                    }
                }
            }
        }

        private bool GoalInstanceFromType(Type mayNotBeTheDependency, out IGoal goal)
        {
            return GoalInstanceFromType(mayNotBeTheDependency, out goal, false);
        }

        internal bool GoalInstanceFromType(Type mayNotBeTheDependency, out IGoal goal, bool isViewCategory) {
            Type type = mayNotBeTheDependency;
            bool isLogicalCategory = false;

            // Re-resolves the type through its assembly-qualified name. When it fails to resolve,
            // or the name is null (for example for generic parameters), the type as passed in is
            // used.
            Type resolvedType = type.AssemblyQualifiedName != null ? Type.GetType( type.AssemblyQualifiedName ) : null;
            var realType = resolvedType;
            if( realType != null ) {type = realType;} else {realType = type;} // follows resolvers by loading the actual type of a 
            //                                                          dependency if it hold a generic of some sorte

            // A logical category PUID is turned into a goal by using its nested Loading type; instead of looking
            // at the PUID directly.
            /////////////////////////// Test for Logical Category by Loading Type //////////////
            if( !isViewCategory && ( type.GetCustomAttributes( typeof(LogicalCategoryAttribute), false ).Length == 1 ) ) {
                isLogicalCategory = true;
            }
            if( isViewCategory || isLogicalCategory ) {
                // Walks up the base types until one declares a public nested type named Loading.
                // It throws when the chain runs out.
                do {
                    type = realType.GetNestedType( "Loading" );
                    if( type != null ) {break;}
                    realType = realType.BaseType;
                    if( realType == null ) {
                        throw new Exception( "Category type and its base types lack public Loading nested type." );
                    }
                } while( true );
            }
			
            // An open generic Loading type is closed with the category type's own generic
            // arguments. For example, Loading nested in C<T> resolved for C<int> becomes
            // Loading<int>.
            if( type.IsGenericTypeDefinition ) {
                Type[] genericArgs = realType.GetGenericArguments();
                type = type.MakeGenericType( genericArgs );
            }
            
            PropertyInfo p = type.GetProperty( "Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy );
            AssertLogThrow( p == null, "Goal type and its base types lack public property Instance", mayNotBeTheDependency );
            // The goal is a singleton exposed through a public static Instance property.
            // FlattenHierarchy lets the property be inherited from a base class.
            goal = p.GetValue( null, null ) as IGoal;
            AssertLogThrow( goal == null, "Goal type's Instance property is null", mayNotBeTheDependency );

            // Returns true only for logical categories. Each category goal is recorded and
            // subscribed only once, under the logicalCategoryTypeForGoal lock.
            if( !isLogicalCategory ) {return false;}

            lock (logicalCategoryTypeForGoal) {
                if (logicalCategoryTypeForGoal.ContainsKey(goal)) {return true;}

                logicalCategoryTypeForGoal[goal] = resolvedType;
                // Subscribes so that a completed category's FinishLoading runs. If the goal is
                // already complete, the handler is invoked immediately instead.
                if( goal.IfNotCompleteSubscribe( OnGoalCompleted ) ) {
                    OnGoalCompleted( goal );
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the goal list from DependenciesAttribute instances. When incompleteOnly is true,
        /// goals that are already complete are left out. When an add-on info is supplied, each
        /// logical-category goal also registers that add-on under its category id.
        /// </summary>
        private List<IGoal> GoalsFromDependenciesAttributes(IEnumerable<Object> attributes, bool incompleteOnly,
                                                            SingletonAddOnInfo singletonAddOnInfo)
        {
            var incompleteGoalsDependentOn = new List<IGoal>();
            foreach (Object attribute in attributes) {
                var dependenciesAttribute = attribute as DependenciesAttribute;
                if( dependenciesAttribute == null ) { continue; }

                Type[] dependencies = dependenciesAttribute.Dependencies;
                // An empty Dependencies array is logged but is not fatal. That attribute then adds
                // no goals.
                if( dependencies.Length == 0 ) {
                    string error =   "Type has DependenciesAttribute but its Dependencies property lacks elements"
                                   + ( singletonAddOnInfo != null ? ( "; addOnInfo.Type.FullName " + singletonAddOnInfo.Type.FullName ) : "." );
                    Log.Error( error );
                }

                foreach( var dependency in dependencies ) {
                    IGoal goal;
                    bool isLogicalCategoryGoal = GoalInstanceFromType( dependency, out goal );
					
                    // Goals keep the order of the attributes and the types within them.
                    // Replacement checks in LoadAddonsFromAssembly compare goals position by
                    // position.
                    if( !incompleteOnly || !goal.IsComplete ) {
                        incompleteGoalsDependentOn.Add( goal );
                    }
                    if( singletonAddOnInfo != null ) {
                        if( isLogicalCategoryGoal && goal is ICategoryGoal ) {
                            string logicalCategoryPUI = MissingInterfaceHandler2.
                                                        GetProcessUniqueId( ( goal as ICategoryGoal ).Category );
                            lock( logicalCategoryById ) {
                                if( !logicalCategoryById.ContainsKey( logicalCategoryPUI ) ) {
                                    logicalCategoryById.Add( logicalCategoryPUI,
                                                             new LogicalCategoryInfo( new List<SingletonAddOnInfo>
                                                                                      { singletonAddOnInfo } ) ); // track them to cover if someone registers their callback interest late
                                } else {
                                    lock( logicalCategoryById[logicalCategoryPUI] ) {
                                        logicalCategoryById[logicalCategoryPUI].AddAddOnInfo( singletonAddOnInfo );
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return incompleteGoalsDependentOn;
        }

        private readonly Dictionary<string, LogicalCategoryInfo> logicalCategoryById =
                             new Dictionary<string,LogicalCategoryInfo>();

        /// <summary>
        /// Returns the external providers of add-ons in these categories that are already loaded.
        /// For the rest, the handler is deferred until they load. Unknown category ids are ignored.
        /// </summary>
        IEnumerable<ITypeProvider> IAddOnLoader.GetLoadedAndSubscribeToNotLoadedAddonsForLogicalCategoryIds(IEnumerable<IProcessUniqueIdentification> logicalCategoryIds,
                                                                                                            AddOnLoadedEventHandler addOnLoadedHandler) {
            var addOnInfos = new List<ITypeProvider>();
            var localLogicalCategoryInfos = new List<LogicalCategoryInfo>();
            lock (logicalCategoryById) {
                foreach (IProcessUniqueIdentification logicalCategoryId in logicalCategoryIds) {
                    LogicalCategoryInfo logicalCategoryInfo;
                    if (logicalCategoryById.TryGetValue(logicalCategoryId.Id, out logicalCategoryInfo)) {
                        localLogicalCategoryInfos.Add(logicalCategoryInfo);						
                    }
                }
            }
            foreach (LogicalCategoryInfo localLogicalCategoryInfo in localLogicalCategoryInfos) {
                lock (localLogicalCategoryInfo) {
                    // The handler is also stored on the category, so add-ons that join the
                    // category later get it deferred as well.
                    localLogicalCategoryInfo.AddAddOnLoadedHandler(addOnLoadedHandler);

                    foreach (SingletonAddOnInfo addOnInfo in localLogicalCategoryInfo.AddOnInfos) {
                        ITypeProvider adapter = null;
                        lock (addOnInfo) {
                            if (addOnInfo.IsLoaded) {
                                adapter = addOnInfo.InstanceExternal;
                            } else {
                                addOnInfo.DeferLoadedEvent(addOnLoadedHandler);
                            }
                        }

                        // Contains keeps each add-on at most once when it belongs to several of
                        // the requested categories.
                        if (adapter != null && !addOnInfos.Contains(adapter)) {
                            addOnInfos.Add(adapter);
                        }
                    }
                }
            }
            return addOnInfos;
        }

        /// <summary>
        /// Adds the view's header right away. A device action item gets its body added right away
        /// too; any other view's body is added by AddBodyToContainer, which may be deferred until
        /// that method's declared goals are complete.
        /// </summary>
        void IAddOnLoader.AddAddOnToContainer(ITypeProvider addOn, IViewContainer viewContainer) {
            var view = addOn.ProvideType<IView>();
            if(view == null) {
                string message = "Typeprovider supplied to AddAddOnToContainer does not provide IView: " +
                                 MissingInterfaceHandler2.GetProcessUniqueId( addOn );
                Log.Error( message );
                return;
            }

            bool isDebugEnabled = Log.IsDebugEnabled;
            if( isDebugEnabled ) { Log.Debug( "Contained view addon loaded: " + MissingInterfaceHandler2.GetProcessUniqueId( addOn ) ); }

            if( view.OmitFromLayout ) {
                if( isDebugEnabled ) { Log.Debug( "Contained view addon omitted from layout: " + MissingInterfaceHandler2.GetProcessUniqueId( addOn ) ); }
                return;
            }

            view.AddHeaderToContainer(viewContainer);

            if( null != addOn.ProvideType<IDeviceActionItem>() ) {
                view.AddBodyToContainer( viewContainer );
            } else {
                var addOnInfo = GetSingletonAddOnInfo(addOn);

                lock (addOnInfo) {
                    AssertLogThrow( !( addOnInfo.Instance is IView ), "IView missing from instance on addOnInfo retrieved for an addon typeprovider that had IView!", addOnInfo );
                    AssertLogThrow( addOnInfo.InstanceExternal.ProvideType<IView>() == null, "IView missing from typeprovider on addOnInfo retrieved for an addon typeprovider that had IView!", addOnInfo );

                    ProcessSingletonLoadingEventsTrigger<IView>( addOnInfo, "AddBodyToContainer", new object[] {viewContainer} );
                }
            }
        }

        /// <summary>
        /// Registers an empty category entry for this id, only if none exists, so that later
        /// subscriptions find it.
        /// </summary>
        void IAddOnLoader.EnsureLogicalCategoryInstanceForType(IProcessUniqueIdentification logicalCategoryid,
                                                               Type logicalCategoryType) {
            lock (logicalCategoryById) {
                if (logicalCategoryById.ContainsKey(logicalCategoryid.Id))
                    return;

                IGoal goal;
                if (!GoalInstanceFromType(logicalCategoryType, out goal)) {
                    string message = "A type for a logical category was expected; got type: " + logicalCategoryType.FullName;
                    if (Log.IsDebugEnabled) {
                        Log.Debug(message);
                    }
                }

                logicalCategoryById.Add(logicalCategoryid.Id, new LogicalCategoryInfo(new List<SingletonAddOnInfo>()));
            }
        }

        internal void SetAddOnProcessUniqueIdentitiesToSkipLoading(IEnumerable<IProcessUniqueIdentification> addOnPUIDs) {
            addOnPUIDsToSkipLoading = new List<string>();
            foreach (IProcessUniqueIdentification addOnPUID in addOnPUIDs) {
                addOnPUIDsToSkipLoading.Add( addOnPUID.Id );
            }
        }

        internal bool HasAddOnInstanceForId(IProcessUniqueIdentification id) {
            lock (addOnInfoById) {
                return addOnInfoById.ContainsKey( id.Id );
            }
        }

        public ITypeProvider GetLoadedAddOnById(IProcessUniqueIdentification id) {
            lock( addOnInfoById ) {
                SingletonAddOnInfo addOnInfo;
                if( addOnInfoById.TryGetValue( id.Id, out addOnInfo ) ) {
                    return addOnInfo.InstanceExternal;
                }
            }
            return null;
        }

        public ISingleton GetLoadedAddOnSingletonById(IProcessUniqueIdentification id) {
            lock( addOnInfoById ) {
                SingletonAddOnInfo addOnInfo;
                if( addOnInfoById.TryGetValue( id.Id, out addOnInfo ) ) {
                    return addOnInfo.Instance;
                }
            }
            return null;
        }

        private readonly Dictionary<string,List<Action<ITypeProvider>>> loadedObservers =
                         new Dictionary<string,List<Action<ITypeProvider>>>();

        /// <summary>
        /// Runs onAdded immediately when the add-on is loaded; otherwise it waits until the add-on
        /// is registered. Holding the addOnInfoById lock keeps registration from happening between
        /// the check and the subscription.
        /// </summary>
        public void ExecuteOrSubscribeToAddition(IProcessUniqueIdentification id, Action<ITypeProvider> onAdded) {
            ITypeProvider addOn;

            lock (addOnInfoById) {
                addOn = GetLoadedAddOnById(id);
                if (addOn == null) {
                    lock (loadedObservers) {
                        if (!loadedObservers.ContainsKey(id.Id)) {
                            loadedObservers[id.Id] = new List<Action<ITypeProvider>>();
                        }
                        loadedObservers[id.Id].Add(onAdded);
                    }
                    return;
                }
            }

            onAdded(addOn);
        }

        public string GetAddOnVersionStringById(IProcessUniqueIdentification id) {
            lock (addOnInfoById) {
                SingletonAddOnInfo addOnInfo;
                if( !addOnInfoById.TryGetValue( id.Id, out addOnInfo ) ) {
                    return null;
                }

                // The instance's type, or the add-on's type while no instance has been created yet.
                object[] versionAttributes = ( addOnInfo.Instance != null ? addOnInfo.Instance.GetType() : addOnInfo.Type ).GetCustomAttributes( typeof(SingletonVersionAttribute), false );
                return ( versionAttributes.Length == 0 ) ? null : versionAttributes[0].ToString();
            }
        }

        /// <summary>
        /// Observers are copied and cleared under the lock but called outside it. Each runs once,
        /// and an observer may register new observers without deadlocking.
        /// </summary>
        private void ExecuteLoadedObservers(IProcessUniqueIdentification id) {
            lock (loadedObservers) {
                if (!loadedObservers.ContainsKey(id.Id) ||
                    loadedObservers[id.Id].Count == 0)
                    return;
            }

            List<Action<ITypeProvider>> callMe = new List<Action<ITypeProvider>>();

            lock (loadedObservers) {
                if (loadedObservers.ContainsKey(id.Id)) {
                    loadedObservers[id.Id].ForEach(callMe.Add);
                    loadedObservers[id.Id].Clear();
                }
            }

            ITypeProvider provider = GetLoadedAddOnById(new StringToIProcessUniqueIdentification(id.Id));
            callMe.ForEach(f => f(provider));
        }
		
        /// <summary>
        /// With lockRetVal true, the caller gets the info already locked through Monitor.Enter and
        /// must call Monitor.Exit.
        /// </summary>
        private SingletonAddOnInfo GetSingletonAddOnInfo(ISingleton singletonAddOn, bool lockRetVal) {
            SingletonAddOnInfo singletonAddOnInfo;
            lock( addOnInfoByAddOn ) {
                if (addOnInfoByAddOn.TryGetValue(singletonAddOn, out singletonAddOnInfo) && lockRetVal)
                    Monitor.Enter(singletonAddOnInfo);
                else if (singletonAddOnInfo == null)
                    AssertLogThrow(true, "No info is know about singleton", singletonAddOn.GetType());
            }

            return singletonAddOnInfo;
        }
		
        private ITypeProvider GetExternalInstanceForSingletonAddOn(ISingleton singletonAddOn) {
            var singletonAddOnInfo = GetSingletonAddOnInfo(singletonAddOn, true);
            var value=singletonAddOnInfo.InstanceExternal;
            Monitor.Exit(singletonAddOnInfo);
            return value;
        }

        /// <summary>
        /// Throws unless the provider is the registered external instance of a loaded add-on with
        /// the same process-unique id.
        /// </summary>
        private SingletonAddOnInfo GetSingletonAddOnInfo(ITypeProvider singletonAddOnAdapter) {
            SingletonAddOnInfo result;
            lock( addOnInfoByInstanceExternal ) {
                addOnInfoByInstanceExternal.TryGetValue(singletonAddOnAdapter, out result);
            }

            AssertLogThrow(result == null,
                "No addOnInfo is known for the supplied ITypeProvider instance, meaning that the supplied ITypeProvider instance is not actually for an addon instance.");

            lock (result) {
                AssertLogThrow(result.Instance == null, "addOnInfo retrieved for an addon adapter has no instance", result);
                AssertLogThrow(result.InstanceExternal == null, "addOnInfo retrieved for an addon adapter has no external instance", result);

                AssertLogThrow(singletonAddOnAdapter.ProvideType<IProcessUniqueIdentification>() != result.InstanceExternal.ProvideType<IProcessUniqueIdentification>(),
                               "addOnInfo retrieved for an addon adapter has instance with different puid then addon adapter", result);

                return result;
            }
        }

        /// <summary>
        /// Add-ons in observation mode hold back every loaded notification until they leave that
        /// mode. Otherwise the global event, the deferred observers, the handler and OnAfterLoaded
        /// run in that order.
        /// </summary>
        private void ProcessSingletonObservationMode(SingletonAddOnInfo newSingletonAddOnInfo,
                                                     AddOnLoadedEventHandler addOnLoadedHandler) {
            ISingleton singleton = newSingletonAddOnInfo.Instance;
            AssertLogThrow( singleton == null, "Addon Instance is unexpectedly null in ProcessSingletonObservationMode" );
			
            newSingletonAddOnInfo.ObservationMode = singleton.ObservationMode;
			
            // We block the viewcontainer from becoming visible when an addon is in observation mode.
            if (newSingletonAddOnInfo.ObservationMode) {
                newSingletonAddOnInfo.DeferLoadedEvent(addOnLoadedHandler);
                return;
            }
            if( AddOnLoaded != null ) {
                AddOnLoaded( newSingletonAddOnInfo.InstanceExternal );
            }
            if( newSingletonAddOnInfo.DeferredLoadingObservers != null ) {
                List<AddOnLoadedEventHandler> deferredLoadingObservers = newSingletonAddOnInfo.DeferredLoadingObservers;
                // The deferred list is cleared so a later trip through observation mode does not
                // notify the same observers twice.
                newSingletonAddOnInfo.DeferredLoadingObservers = null; // be sure to remove the list for the next time in case of any observation mode switcheroo's.

                foreach( AddOnLoadedEventHandler deferredLoadingObserver in deferredLoadingObservers ) {
                    deferredLoadingObserver( newSingletonAddOnInfo.InstanceExternal );
                }
            }
            if( addOnLoadedHandler != null ) {
                addOnLoadedHandler( newSingletonAddOnInfo.InstanceExternal );
            }

            ProcessSingletonLoadingEventsTrigger<ISingleton>( newSingletonAddOnInfo, "OnAfterLoaded", null );
        }

        private void ProcessSingletonLoadingEventsTrigger<I>(SingletonAddOnInfo singletonAddOnInfo,
                                                             String methodName, Object[] args) where I : class
        {
            ISingleton instance = singletonAddOnInfo.Instance;
            AssertLogThrow( instance == null, "singletonAddOnInfo.Instance is null in ProcessSingletonLoadingEventsTrigger", singletonAddOnInfo );
            MethodInfo instanceMethodInfo = instance.GetType().GetMethod( methodName );

            MethodInfo methodInfo;
            Object invokeOn;
            if( typeof(I) == typeof(ISingleton) ) {
                invokeOn = singletonAddOnInfo.Instance;
                methodInfo = instanceMethodInfo;
            } else {
                ITypeProvider addOnInstanceExternal = singletonAddOnInfo.InstanceExternal;

                AssertLogThrow( addOnInstanceExternal == null,
                                "singletonAddOnInfo.InstanceExternal is null in ProcessSingletonLoadingEventsTrigger", singletonAddOnInfo );
                invokeOn = addOnInstanceExternal.ProvideType<I>();
                AssertLogThrow( invokeOn == null,
                                "ingletonAddOnInfo.InstanceExternal.ProvideType<I>() returned null in ProcessSingletonLoadingEventsTrigger", singletonAddOnInfo );

                methodInfo = invokeOn.GetType().GetMethod( methodName );
            }

            // Dependencies are read from the instance's method even when the call goes to the
            // external provider.
            List<IGoal> incompleteDependedUponGoals = GoalsFromDependenciesAttributes( instanceMethodInfo.GetCustomAttributes( typeof(DependenciesAttribute), false ), true, null ).ToList();
            if( incompleteDependedUponGoals.Count > 0 ) {
                singletonAddOnInfo.
                    OnCurrentGoalCompleted.
                    Add( new DeferredMethodInvocation( methodInfo, invokeOn, args ) );

                lock( addOnsDependentOnGoal ) {
                    foreach( IGoal incompleteDependedUponGoal in incompleteDependedUponGoals ) {
                        singletonAddOnInfo.IncompleteGoalsDependentOn.Add( incompleteDependedUponGoal );
                        HandleIncompleteGoalForAddOn( incompleteDependedUponGoal, singletonAddOnInfo, null );
                    }
                }
                return;
            }

            // Never runs the method on the UI thread: it runs inline on a background thread,
            // otherwise on the thread pool.
            if (Core.Instance.UISynchronization.IsCurrentThreadNotTheUIThread) {					// we are already off the UI thread
                methodInfo.Invoke(invokeOn, args);													// so start things running in-line
            } else {
                ThreadPool.QueueUserWorkItem(a => { methodInfo.Invoke(invokeOn, args); }, null);	// or off on a secondary thread.
            }
        }

        private static string GetVersionAttributeValueForType(Type type) {
            Object[] versionAttributes = type.GetCustomAttributes( typeof(SingletonVersionAttribute), false );
            return ( versionAttributes.Length < 1 ) ? null : versionAttributes[0].ToString();
        }

        private static bool HasSingletonAttribute(Type type) {
            return ( 1 == type.GetCustomAttributes( typeof(SingletonAttribute), false ).Length );
        }

        /// <summary>
        /// Returns the first id that contains the class name as a substring. When nothing matches,
        /// First throws and the result is null.
        /// </summary>
        public IProcessUniqueIdentification AttemptGetIdFromClassName(string className) {
            if( string.IsNullOrEmpty( className ) || addOnInfoById == null ) {
                return null;
            }

            try {
                var kvp = addOnInfoById.First( addon => addon.Key.Contains( className ) );
                return kvp.Key == null ? null : kvp.Value.InstanceExternal.ProvideType<IProcessUniqueIdentification>();
            } catch( Exception e ) {
                Log.Debug( string.Format( "Error getting IProcessUniqueIdentification from string.\n{0}", e ) );
                return null;
            }
        }

        /// <summary>
        /// Moves an add-on out of observation mode and then sends the loaded notifications that
        /// were held back while it was in that mode.
        /// </summary>
        internal void LeaveObservationMode(ISingleton addOn) {
            SingletonAddOnInfo singletonAddOnInfo = GetSingletonAddOnInfo(addOn, false);
            List<AddOnLoadedEventHandler> deferredLoadedObservers;
            lock (singletonAddOnInfo) {
                AssertLogThrow( !singletonAddOnInfo.ObservationMode, "Only addons in observation mode can leave it.", singletonAddOnInfo );
                singletonAddOnInfo.ObservationMode = false;
                deferredLoadedObservers = singletonAddOnInfo.DeferredLoadingObservers;
                singletonAddOnInfo.DeferredLoadingObservers = null; // be sure to remove the list for the next time in case of any oscilation.
            }

            ITypeProvider externalInstance = GetExternalInstanceForSingletonAddOn(addOn);

            if( AddOnLoaded != null ) {
                AddOnLoaded( externalInstance );
            }
            if( deferredLoadedObservers != null ) {
                lock( deferredLoadedObservers ) {
                    foreach( var observer in deferredLoadedObservers ) {
                        observer( externalInstance );
                    }
                }
            }

            lock( singletonAddOnInfo ) {
                ProcessSingletonLoadingEventsTrigger<ISingleton>( singletonAddOnInfo, "OnAfterLoaded", null );
            }
        }

        /// <summary>
        /// Logs and throws when b is true, so b states the failure condition, not the expectation.
        /// </summary>
        private static void AssertLogThrow(bool b, String message, SingletonAddOnInfo singletonAddOnInfo) {
            if( !b ) { return; }
            message += "; AddOn Type.AssemblyQualifiedName:" + singletonAddOnInfo.Type.AssemblyQualifiedName;
            Log.Error( message );
            throw new Exception( message );
        }

        private static void AssertLogThrow(bool b, String message, Type type) {
            if( !b ) { return; }
            message += "; Type Type.AssemblyQualifiedName:" + type.AssemblyQualifiedName;
            Log.Error( message );
            throw new Exception( message );
        }

        private static void AssertLogThrow(bool b, String msg) {
            if( !b ) { return; }
            Log.Error( msg );
            throw new Exception( msg );
        }

        private class DeferredMethodInvocation
        {
            public readonly MethodInfo MethodInfo;
            public readonly Object Instance;
            public readonly Object[] MethodArgs;

            public DeferredMethodInvocation(MethodInfo methodInfo, Object instance, Object[] methodArgs) {
                MethodInfo = methodInfo;
                Instance = instance;
                MethodArgs = methodArgs;
            }
        }

        private class ProxyDisallowed : ITypeProvider
        {
            public static ProxyDisallowed Instance = new ProxyDisallowed();
            public T ProvideType<T>() where T : class 
            {
                throw new NotImplementedException("This implementation is for internal use by the addon loader, so thise method should never be called.");
            }
        }

        private class SingletonAddOnInfo : AssemblyLoader.TypeInfo, IHost
        {
            public ISingleton Instance;
            public ITypeProvider Adapter;
            public ITypeProvider Proxy;
            public readonly List<IGoal> IncompleteGoalsDependentOn;
            public bool ObservationMode;
            public List<AddOnLoadedEventHandler> DeferredLoadingObservers;
            public List<IGoal> GoalsDependentOn;

            public ICore Core {
                get { return PelviMex.Core.Instance; }
            }

            public void LeaveObservationMode() {
                var addOnLoader = PelviMex.Core.Instance.AddOnLoader as AddOnLoader;
                if(addOnLoader == null) {return;}
                addOnLoader.LeaveObservationMode(Instance);
            }

            public string Version {
                get { return GetVersionAttributeValueForType(Type); }
            }

            public void UpdateMetadata(AssemblyLoader.AssemblyInfo assemblyInfo, Type type, List<IGoal> goalsDependentOn) {
                // Marks that the metadata has moved ahead of the current instance, so the second
                // pass treats this add-on as a replacement.
                AreMetadataAndInstanceInSync = false;
                UpdateMetadata(assemblyInfo, type);
                GoalsDependentOn = goalsDependentOn;
            }

            /// <summary>
            /// Specifies that the instance has loaded, and is not in observation mode.
            /// Instances stay IsLoaded, so long as they do not go back to observation mode.
            /// Some instances (such as logical categories) may have additional meaning on
            /// to what it means deeply to be loaded.  But that rabbit hole doesn't impact
            /// the context of the IsLoaded property.
            /// </summary>
            public bool IsLoaded {
                get { return !ObservationMode && Instance != null;}
            }

            /// <summary>
            /// Computed fresh on each read from GoalsDependentOn, keeping their order.
            /// </summary>
            public List<IGoal> IncompleteGoals {
                get {
                    var incompleteGoals = new List<IGoal>();
                    foreach (var goalDependedUpon in GoalsDependentOn) {
                        if (!goalDependedUpon.IsComplete) {
                            incompleteGoals.Add(goalDependedUpon);
                        }
                    }
                    return incompleteGoals;
                }
            }

            public List<DeferredMethodInvocation> OnCurrentGoalCompleted = new List<DeferredMethodInvocation>();

            public void DeferLoadedEvent(AddOnLoadedEventHandler addOnLoadedHandler) {
                if( addOnLoadedHandler == null ) {return;}
                if( DeferredLoadingObservers == null ) {
                    DeferredLoadingObservers = new List<AddOnLoadedEventHandler> { addOnLoadedHandler };
                } else {
                    DeferredLoadingObservers.Add( addOnLoadedHandler );
                }
            }

            public void DeferLoadedEvents(List<AddOnLoadedEventHandler> addOnLoadedHandlers) {
                if( DeferredLoadingObservers == null ) {
                    DeferredLoadingObservers = new List<AddOnLoadedEventHandler> { };
                }
                DeferredLoadingObservers.AddRange( addOnLoadedHandlers );
            }

            public bool AreMetadataAndInstanceInSync = true;

            public bool ProxyIsValid {
                get { return (Proxy != null) && (Proxy != AddOnLoader.ProxyDisallowed.Instance); }
            }

            /// <summary>
            /// Callers get the proxy when one is valid, so swapping the instance behind the proxy
            /// does not affect them. Otherwise they get the raw adapter.
            /// </summary>
            public ITypeProvider InstanceExternal {
                get {
                    if (ProxyIsValid) {
                        return Proxy;
                    }
                    return Adapter;
                }
            }

            public SingletonAddOnInfo(AssemblyLoader.AssemblyInfo AssemblyInfo, Type Type, ISingleton Instance,
                                      List<IGoal> IncompleteGoalsDependentOn, List<IGoal> GoalsDependentOn)
                : base(AssemblyInfo, Type) {
                this.Instance = Instance;
                this.IncompleteGoalsDependentOn = IncompleteGoalsDependentOn != null ? IncompleteGoalsDependentOn : new List<IGoal>();
                this.GoalsDependentOn = GoalsDependentOn != null ? GoalsDependentOn : new List<IGoal>();
            }

            /// <summary>
            /// When a valid proxy exists, only the adapter is rebuilt so the existing proxy can be
            /// pointed at it. Without ProxyRequirementsAttribute an add-on is proxied by default.
            /// </summary>
            public void SetAddOnInstances(ISingleton addOn) {
                Instance = addOn;
                if (ProxyIsValid) {
                    Adapter = TypeIsIdentityAdapterFactory.GetAdapter(Instance);
                } else {
                    bool proxyRequired = true;

                    var proxyReqAttribs = Type.GetCustomAttributes(typeof(ProxyRequirementsAttribute), false);
                    if (proxyReqAttribs.Length != 0) {
                        proxyRequired = (proxyReqAttribs[0] as ProxyRequirementsAttribute).ProxyRequired;
                    }
					
                    if (proxyRequired) {
                        Adapter = TypeIsIdentityAdapterFactory.GetAdapter(Instance);
                        Proxy = ProxiedAddOnAdapterFactory.GetProxy(Adapter);
                    } else {
                        Adapter = TypeIsIdentityAdapterFactory.GetAdapter(Instance);
                        // The sentinel marks an add-on that opted out of proxying, so ProxyIsValid
                        // is false and the add-on can never be replaced.
                        Proxy = ProxyDisallowed.Instance;
                        if( Log.IsDebugEnabled ) {
                            Log.Debug( "AddOn has required that it not be proxied; puid of AddOn:" +
                                       Adapter.ProvideType<IProcessUniqueIdentification>().Id );
                        }
                    }
                }
            }

            public void ClearAddOnInstances() {
                ISingleton toDispose = Instance;
				
                Instance = null;
                Adapter = null;
                Proxy = null;
				
                toDispose.Dispose();
            }
        }

        private class LogicalCategoryInfo
        {
            readonly List<SingletonAddOnInfo> addOnInfos;
            readonly List<AddOnLoadedEventHandler> addOnLoadedHandlers = new List<AddOnLoadedEventHandler>();

            public LogicalCategoryInfo(List<SingletonAddOnInfo> addOnInfos) {
                this.addOnInfos = addOnInfos;
            }

            public IEnumerable<SingletonAddOnInfo> AddOnInfos {
                get { return addOnInfos; }
            }

            /// <summary>
            /// Duplicates are ignored. A newly added add-on receives every handler already
            /// registered on the category, so late joiners still notify subscribers who registered
            /// earlier.
            /// </summary>
            public void AddAddOnInfo(SingletonAddOnInfo singletonAddOnInfo) {
                if( addOnInfos.Contains(singletonAddOnInfo) ) {return;}
					
                if(addOnLoadedHandlers.Count > 0) { singletonAddOnInfo.DeferLoadedEvents(addOnLoadedHandlers); }

                addOnInfos.Add(singletonAddOnInfo);
            }

            public void AddAddOnLoadedHandler(AddOnLoadedEventHandler addOnLoadedHandler) {
                addOnLoadedHandlers.Add(addOnLoadedHandler);
            }
        }

        private static readonly bool _debug = Core.Instance.Configuration.GetAlternateSetting("pcdroverrides", "app.tracking.debugthreads").ToLower() == false.ToString().ToLower();
        private static readonly ILog Log = Core.Instance.GetLogger(typeof (AddOnLoader));
        private static readonly String settingStr = Core.Instance.Configuration.GetSetting("force.enable.addons");
    }
}
