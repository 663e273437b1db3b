using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using Seltevik.Core.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Seltevik.App.Services
{
    public class SimulateProfileUpdateEventArgs : EventArgs
    {
        public Entity Added { get; }

        public SimulateProfileUpdateEventArgs(Entity added)
        {
            Added = added;
        }
    }

    /// <summary>
    /// Holds the 3D sheet of the profile being simulated (block "Mesh", one part per edge and bend, each
    /// carrying its BendInfo) and bends its edges.
    /// </summary>
    public class SimulateProfileService
    {
        /// <summary>
        /// Process-wide instance; view models subscribe to its events.
        /// </summary>
        public static SimulateProfileService Default { get; } = new SimulateProfileService();

        public Block SimulationBlock { get; private set; }

        public List<Entity> DebugEntities { get; } = new List<Entity>();

        public event EventHandler<SimulateProfileUpdateEventArgs> SimulateProfileUpdate;

        public event EventHandler SimulationCreated;

        /// <summary>
        /// Bends the bend with the given id to the target angle and reports the changed part.
        /// </summary>
        public void BendEdge(string id, double targetAngle, bool notify)
        {
            // Debug entities are cleared on every call, even when the id is not found.
            DebugEntities.Clear();

            // Parts are matched by the ID of their BendInfo. With no block or no match nothing
            // changes and no event is raised.
            var part = SimulationBlock?.Entities.FirstOrDefault(e => (e.EntityData as BendInfo)?.ID == id);
            if (part == null)
                return;

            var info = (BendInfo)part.EntityData;
            // Only the stored angle changes here. Subscribers such as AutomaticViewModel redraw
            // the part from the event.
            info.CurrentAngle = targetAngle;

            if (notify)
                SimulateProfileUpdate?.Invoke(this, new SimulateProfileUpdateEventArgs(part));
        }
    }
}
