/*
 * Works as a page template, in edit mode too. It collects its child Module components; Fill maps a
 * ModuleData list onto them by index, and ToData reads them back in the same order. Awake logs
 * errors when there are no modules or when TemplateID is still negative.
 */
using System;
using System.Collections.Generic;
using ResistanceAcademy;
using UnityEngine;

[ExecuteInEditMode]
public class JournalViewerTemplate : MonoBehaviour
{
    private Module[] modules;
    public int TemplateID = -1;

    public IEnumerable<Module> Modules { get { return modules; } }

    void FindModules()
    {
        modules = GetComponentsInChildren<Module>();
    }

    void Awake()
    {
        FindModules();
        if (modules == null || modules.Length == 0)
        {
            Debug.LogError("No children found under template " + gameObject.name + " no modules for xml information to be loaded into");
        }
        if (TemplateID < 0)
        {
            Debug.LogError("Template ID needs to set for " + gameObject.name);
        }
    }

    public void Fill(List<ModuleData> data)
    {
        if (data == null)
        {
            return;
        }
        if (modules == null)
        {
            FindModules();
        }
        // Modules are filled only up to data.Count. With 3 modules and 2 entries, module 2 keeps
        // its content and an error is logged; entries beyond the module count are ignored.
        for (int i = 0; i < modules.Length; i++)
        {
            if (i >= data.Count)
            {
                Debug.LogError("More data than modules to fill. Possible mismatch of templates. ");
                continue;
            }
            modules[i].Fill(data[i]);
        }
    }

    public List<ModuleData> ToData()
    {
        var ret = new List<ModuleData>();
        foreach (var module in modules)
        {
            ret.Add(module.ToData());
        }

        return ret;
    }
}
