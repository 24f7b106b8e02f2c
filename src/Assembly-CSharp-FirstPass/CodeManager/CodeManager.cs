/*
 * Periodically writes changed data sets to storage from a Unity component. Start schedules Save,
 * and Save reschedules itself, so it runs every saveTick seconds. On each run, Save looks at every
 * code group state, four named sets and each module in IntellModuleSetsEx. For each one that is
 * dirty and ready, it starts a coroutine that sets the IsLocked flag, saves, then clears the flag.
 * SaveImmediate does the same work at once, without coroutines. The class and the other save paths
 * share only the IsDirty, IsReady and IsLocked flags on each set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Codes;

public class CodeAutoSave : MonoBehaviour
{
    /// <summary>
    /// Holds the keys of sets whose coroutine is waiting for a lock to clear. Keys are a CodeType
    /// name, a fixed set name or a module Name.
    /// </summary>
    HashSet<string> hashWaitSaves = new HashSet<string>(); // 保存列表
    /// <summary>
    /// Seconds between auto-save passes, and also how long a coroutine waits when it finds a set
    /// locked.
    /// </summary>
    float saveTick = 5.0f;

    /// <summary>
    /// Self is assigned here, so it returns the instance constructed most recently.
    /// </summary>
    private CodeAutoSave()
    {
        _This = this;
    }

    void Start()
    {
        // Schedules only the first pass, five seconds after start; Save schedules each later one.
        Invoke ("Save", saveTick);
    }

    // 协调工作只有一个在工作, 跟其他时期的对象加载是同一时间的
    IEnumerator SaveCodeGroupSet(CodeMaker.CodeType ct, Codes.CodeGroupState state)
    {
        // When the set is locked, the first waiter records the key and waits saveTick seconds. A
        // second waiter that finds the key already present waits one frame instead. Both then
        // remove the key and go on to save without checking the lock again.
        if (state.IsLocked) {
            if (hashWaitSaves.Contains (ct.ToString())) {
                yield return null;
            } else {
                hashWaitSaves.Add (ct.ToString());

                yield return new WaitForSeconds(saveTick);
            }

            hashWaitSaves.Remove (ct.ToString());
        }

        // Lock, Save and unlock run with no yield between them, so on the main thread other code
        // never sees this set locked in the middle of a save.
        state.IsLocked = true;
        Codes.CodeHelper.Save(ct);
        state.IsLocked = false;
    }

    /// <summary>
    /// Follows the same wait, lock and save steps as SaveCodeGroupSet, keyed by the fixed name
    /// "PalaceGroupSets".
    /// </summary>
    IEnumerator SavePalaceGroupSets()
    {
        if (xmlSets.MemPalaceSets.IsLocked) {
            if (hashWaitSaves.Contains ("PalaceGroupSets")) {
                yield return null;
            } else {
                hashWaitSaves.Add ("PalaceGroupSets");

                yield return new WaitForSeconds(saveTick);
            }

            hashWaitSaves.Remove ("PalaceGroupSets");
        }

        xmlSets.MemPalaceSets.IsLocked = true;
        xmlSets.MemPalaceSets.Save ();
        xmlSets.MemPalaceSets.IsLocked = false;
    }

    /// <summary>
    /// Same steps as SaveCodeGroupSet, keyed by "GUDataSets".
    /// </summary>
    IEnumerator SaveGUDataSets()
    {
        if (GlobalUtility.GUDataSets.IsLocked) {
            if (hashWaitSaves.Contains ("GUDataSets")) {
                yield return null;
            } else {
                hashWaitSaves.Add ("GUDataSets");

                yield return new WaitForSeconds(saveTick);
            }

            hashWaitSaves.Remove ("GUDataSets");
        }

        GlobalUtility.GUDataSets.IsLocked = true;
        GlobalUtility.GUDataSets.Save ();
        GlobalUtility.GUDataSets.IsLocked = false;
    }

    /// <summary>
    /// Same steps as SaveCodeGroupSet, keyed by "GamesSets".
    /// </summary>
    IEnumerator SaveGamesSets()
    {
        if (xmlSets.GamesSets.IsLocked) {
            if (hashWaitSaves.Contains ("GamesSets")) {
                yield return null;
            } else {
                hashWaitSaves.Add ("GamesSets");

                yield return new WaitForSeconds(saveTick);
            }

            hashWaitSaves.Remove ("GamesSets");
        }

        xmlSets.GamesSets.IsLocked = true;
        xmlSets.GamesSets.Save ();
        xmlSets.GamesSets.IsLocked = false;
    }

    /// <summary>
    /// Same steps as SaveCodeGroupSet, keyed by "IntellModuleSets".
    /// </summary>
    IEnumerator SaveIntellModuleSets()
    {
        if (xmlSets.IntellModuleSets.IsLocked) {
            if (hashWaitSaves.Contains ("IntellModuleSets")) {
                yield return null;
            } else {
                hashWaitSaves.Add ("IntellModuleSets");

                yield return new WaitForSeconds(saveTick);
            }

            hashWaitSaves.Remove ("IntellModuleSets");
        }

        xmlSets.IntellModuleSets.IsLocked = true;
        xmlSets.IntellModuleSets.Save ();
        xmlSets.IntellModuleSets.IsLocked = false;
    }

    /// <summary>
    /// Same steps as SaveCodeGroupSet, keyed by the module's own Name, so two modules that share a
    /// name share one wait entry.
    /// </summary>
    IEnumerator SaveIntellModuleSetsEx(xmlSets.IMSetModule _setModule)
    {
        if (_setModule.IsLocked) {
            if (hashWaitSaves.Contains (_setModule.Name)) {
                yield return null;
            } else {
                hashWaitSaves.Add (_setModule.Name);

                yield return new WaitForSeconds (saveTick);
            }

            hashWaitSaves.Remove (_setModule.Name);
        }

        _setModule.IsLocked = true;
        _setModule.Save ();
        _setModule.IsLocked = false;
    }

    /// <summary>
    /// Each pass covers code groups, the palace sets, the GU data sets, the games sets, the module
    /// sets, then each module. The order matches SaveImmediate.
    /// </summary>
    public void Save()
    {
        foreach (CodeMaker.CodeType tCodeType in Codes.CodeGroupSet.Self.DicCodeGroupState.Keys) {
            Codes.CodeGroupState groupState = Codes.CodeGroupSet.Self.DicCodeGroupState [tCodeType];
            // IsDirty is cleared whether or not IsReady allowed a coroutine to start. For example,
            // a set that is dirty but not ready at a tick is not dirty at the next tick unless
            // something marks it again.
            if (groupState.IsDirty) {
                if (groupState.IsReady) {
                    StartCoroutine(SaveCodeGroupSet(tCodeType, groupState));
                }

                groupState.IsDirty = false;
            }
        }

        if (xmlSets.MemPalaceSets.IsDirty) {
            if (xmlSets.MemPalaceSets.IsReady) {
                StartCoroutine(SavePalaceGroupSets());
            }

            xmlSets.MemPalaceSets.IsDirty = false;
        }

        if (GlobalUtility.GUDataSets.IsDirty) {
            if (GlobalUtility.GUDataSets.IsReady) {
                StartCoroutine(SaveGUDataSets());
            }

            GlobalUtility.GUDataSets.IsDirty = false;
        }

        if (xmlSets.GamesSets.IsDirty) {
            if (xmlSets.GamesSets.IsReady) {
                StartCoroutine(SaveGamesSets());
            }

            xmlSets.GamesSets.IsDirty = false;
        }

        if (xmlSets.IntellModuleSets.IsDirty) {
            if (xmlSets.IntellModuleSets.IsReady) {
                StartCoroutine(SaveIntellModuleSets());
            }

            xmlSets.IntellModuleSets.IsDirty = false;
        }

        foreach (KeyValuePair<string, xmlSets.IMSetModule> pair in xmlSets.IntellModuleSetsEx.dicSetModules) {
            if (pair.Value.IsDirty) {
                if (pair.Value.IsReady) {
                    StartCoroutine(SaveIntellModuleSetsEx(pair.Value));
                }

                pair.Value.IsDirty = false;
            }
        }

        // Rescheduling comes last, so the next pass starts saveTick seconds after this one ends
        // and not on a fixed clock.
        Invoke ("Save", saveTick);
    }

    // 立即保存所有东西
    public void SaveImmediate()
    {
        // Saves within this call, in the same order as Save. It does not check IsReady, and it
        // clears IsDirty only after the Save call returns.
        foreach (CodeMaker.CodeType tCodeType in Codes.CodeGroupSet.Self.DicCodeGroupState.Keys) {
            Codes.CodeGroupState groupState = Codes.CodeGroupSet.Self.DicCodeGroupState [tCodeType];
            // Spins until the flag clears. Coroutine saves set and clear the flag with no yield in
            // between.
            while (groupState.IsLocked) {
            }
            if (groupState.IsDirty) {
                groupState.IsLocked = true;
                Codes.CodeHelper.Save(tCodeType);
                groupState.IsDirty = false;
                groupState.IsLocked = false;
            }
        }

        while (xmlSets.MemPalaceSets.IsLocked) {
        }
        if (xmlSets.MemPalaceSets.IsDirty) {
            xmlSets.MemPalaceSets.IsLocked = true;
            xmlSets.MemPalaceSets.Save ();
            xmlSets.MemPalaceSets.IsDirty = false;
            xmlSets.MemPalaceSets.IsLocked = false;
        }

        while (GlobalUtility.GUDataSets.IsLocked) {
        }
        if (GlobalUtility.GUDataSets.IsDirty) {
            GlobalUtility.GUDataSets.IsLocked = true;
            GlobalUtility.GUDataSets.Save ();
            GlobalUtility.GUDataSets.IsDirty = false;
            GlobalUtility.GUDataSets.IsLocked = false;
        }
        
        while (xmlSets.GamesSets.IsLocked) {
        }
        if (xmlSets.GamesSets.IsDirty) {
            xmlSets.GamesSets.IsLocked = true;
            xmlSets.GamesSets.Save ();
            xmlSets.GamesSets.IsDirty = false;
            xmlSets.GamesSets.IsLocked = false;
        }
        
        while (xmlSets.IntellModuleSets.IsLocked) {
        }
        if (xmlSets.IntellModuleSets.IsDirty) {
            xmlSets.IntellModuleSets.IsLocked = true;
            xmlSets.IntellModuleSets.Save ();
            xmlSets.IntellModuleSets.IsDirty = false;
            xmlSets.IntellModuleSets.IsLocked = false;
        }
        
        foreach (KeyValuePair<string, xmlSets.IMSetModule> pair in xmlSets.IntellModuleSetsEx.dicSetModules) {
            while (pair.Value.IsLocked) {
            }
            if (pair.Value.IsDirty) {
                pair.Value.IsLocked = true;
                pair.Value.Save ();
                pair.Value.IsDirty = false;
                pair.Value.IsLocked = false;
            }
        }
    }

    /// <summary>
    /// Set only by the constructor; stays null until an instance has been created.
    /// </summary>
    static CodeAutoSave _This;
    public static CodeAutoSave Self{
        get {
            return _This;
        }
    }
}
