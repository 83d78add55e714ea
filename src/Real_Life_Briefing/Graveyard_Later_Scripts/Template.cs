/*
 * Gathers the Module components under a template and moves a list of ModuleData in or out of them
 * by position: record i fills module i, and ToData reads them back in the same order. Module order
 * is the order GetComponentsInChildren returns.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class Template : MonoBehaviour {

    /// <summary>
    /// A value of -1 means unset; RAJournalConstructor.BuildSlot assigns the prefab's list index.
    /// </summary>
    public int TemplateID = -1;
    private Module[] modules;

    public IEnumerable<Module> Modules
    {
        get { return modules; }
    }

    void FindModules()
    {
        modules = GetComponentsInChildren<Module>();
    }

    void Awake()
    {
        FindModules();

        if (modules == null || modules.Length == 0)
        {
            Debug.LogError("No children found under template " + this.gameObject.name + " no modules for xml information to be loaded into");
        }

        if (TemplateID < 0)
        {
            Debug.LogError("Template ID needs to set for " + this.gameObject.name);
        }

    }

    public void Fill(List<ModuleData> data)
    {
        if (data == null)
        {
            return;
        }


        // Finds the modules on demand if Awake has not yet filled the array.
        if (modules == null)
        {
            FindModules();
        }

        for (int i = 0; i < modules.Length; i++)
        {

            // With fewer records than modules, the extra modules keep their content and an error
            // is logged for each. For example, 3 modules and 2 records leave module 2 as it is and
            // log once; records beyond the module count are ignored.
            if (i >= data.Count)
            {
                Debug.LogError("More data than modules to fill. Possible mismatch of templates. ");
            }
            else
            {
                modules[i].Fill(data[i]);
            }

        }

    }

    public List<ModuleData> ToData()
    {

        List<ModuleData> data = new List<ModuleData>();

        // The modules array must already be set by Awake or Fill.
        foreach (Module module in modules)
        {
            data.Add(module.ToData());
        }

        return data;
    }
}
