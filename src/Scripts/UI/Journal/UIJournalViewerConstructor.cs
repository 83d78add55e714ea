/*
 * Builds and refills one journal page slot beneath a host GameObject. BuildSlot adds the prefab at
 * index templateNumber of the parent viewer's FXPageTemplates as a child, destroying existing
 * children first unless their template already has that TemplateID. The template is cached for
 * FillSlot, which hands it module data, so BuildSlot must run before FillSlot.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIJournalViewerConstructor : UnityEngine.MonoBehaviour
{
    public UIJournalViewer journalViewer;

    private JournalViewerTemplate _templateAssignee;

    public JournalViewerTemplate TemplateAssignee
    {
        get
        {
            // Lazily re-resolves the cached template from the host's children whenever the cache
            // is null.
            if(_templateAssignee == null && JournalTransformPosition.GetComponentInChildren<JournalViewerTemplate>() != null)
            {
                _templateAssignee = JournalTransformPosition.GetComponentInChildren<JournalViewerTemplate>();
            }
            return _templateAssignee; 
        }
        set => _templateAssignee = value;
    }

    public UnityEngine.GameObject JournalTransformPosition;

    private bool occupied
    {
        get
        {
            if (JournalTransformPosition.transform.childCount > 0)
                return true;
            return false;
        }
    }
    public void FillSlot(List<ModuleData> data)
    {
        TemplateAssignee.Fill(data);
    }

    public void BuildSlot(int templateNumber)
    {
        // With no host assigned, this object itself hosts the template.
        if (JournalTransformPosition == null) JournalTransformPosition = gameObject;

        if (occupied)
        {
            // If its the same template we don't need to destroy / rebuild, just re-fill
            if (JournalTransformPosition.GetComponentInChildren<JournalViewerTemplate>().TemplateID != templateNumber)
            {
                DestroyChildren(JournalTransformPosition.transform);
            }
            else
            {
                return;
            }
        }

        if (journalViewer == null) journalViewer = GetComponentInParent<UIJournalViewer>();
        
        var instance = NGUITools.AddChild(JournalTransformPosition, journalViewer.FXPageTemplates[templateNumber]);
        TemplateAssignee = instance.GetComponent<JournalViewerTemplate>();
        // The prefab may lack a JournalViewerTemplate; in that case the TemplateID is left unset.
        if (TemplateAssignee == null)
        {
            Debug.Log("Template assignee equals null");
            return;
        }
        TemplateAssignee.TemplateID = templateNumber;
    }
    
    private void DestroyChildren(Transform t) {
        foreach(Transform child in t.transform) {
            if(child.transform != transform)
                DestroyImmediate(child.gameObject);
        }
        // Clears the cache so the next BuildSlot assignment or the getter's child search replaces
        // it.
        TemplateAssignee = null;
    }
}
