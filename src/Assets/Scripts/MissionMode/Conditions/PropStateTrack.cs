/*
 * Registers a Cinema Director actor track whose Conditions property gathers every Condition
 * component attached to the track's GameObject.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using CinemaDirector;

namespace CinemaDirector
{
    [TimelineTrackAttribute("Prop State Track", TimelineTrackGenre.ActorTrack, CutsceneItemGenre.PropTrack)]
    public class PropStateTrack : ActorItemTrack {
        public List<InteractionSystem.Conditions.Condition> Conditions {
            // Builds a new list on each read, so it reflects components added or removed since the
            // last call.
            get { return GetComponents<InteractionSystem.Conditions.Condition>().ToList(); }
        }
    }
}
