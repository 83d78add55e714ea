/*
 * A serializable name and value pair, both stored as strings.
 */
using System;
using UnityEngine;

namespace QuestSystem
{
    [Serializable]
    public class QuestVariable
    {
        public string name;
        public string val;
    }
}
