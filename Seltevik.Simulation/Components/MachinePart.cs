/*
 * Base for every displayed machine part: a BlockReference whose block name equals the part's Name.
 * Subclasses create a Block with that name in their constructor and fill it from OBJ resources
 * through LoadObjFile and AddEntities. They then add it to the static Blocks list and, for
 * top-level parts, add themselves to Entities. Both lists are shared by all parts and are created
 * by the first constructor that runs.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Resources;

namespace Seltevik.Simulation.Components
{
    public class MachinePart : BlockReference
    {
         protected ILogger _logger;

        public string Name { get; set; }

        /// <summary>
        /// These lists are static, so every part built during the program's run adds to the same
        /// two collections.
        /// </summary>
        public static List<Entity> Entities { get; private set; }
        public static List<Block> Blocks { get; private set; }

        public MachinePart(string name) : base(name)
        {
            this._logger = Log.ForContext<MachinePart>();
            this._logger.Debug("{0} created.", name);
            this.Name = name;

            if (MachinePart.Entities == null)
                MachinePart.Entities = new List<Entity>();

            if (MachinePart.Blocks == null)
                MachinePart.Blocks = new List<Block>();

            // Raising the tick here gives one progress step for every part created, including
            // child parts.
            Machine.OnProgerssTick();
        }

        /// <summary>
        /// Reads the .obj and matching .mtl streams from the assembly's pack resources; resName
        /// must start with "/" because it is appended straight after "OBJ-Files". DoWork runs the
        /// import before the entities are copied out.
        /// </summary>
        protected List<Entity> LoadObjFile(string resName)
        {

            List<Entity> entites = new List<Entity>();

            Uri uriObj = new Uri($"pack://application:,,,/Seltevik.Simulation;component/OBJ-Files{resName}.obj");
            StreamResourceInfo infoObj = Application.GetResourceStream(uriObj);

            Uri uriMtl = new Uri($"pack://application:,,,/Seltevik.Simulation;component/OBJ-Files{resName}.mtl");
            StreamResourceInfo infoMtl = Application.GetResourceStream(uriMtl);

            ReadOBJ dwgImporter = new ReadOBJ(infoObj.Stream, infoMtl.Stream);
            dwgImporter.DoWork();
            entites.AddRange(dwgImporter.Entities);

            return entites;
        }

        /// <summary>
        /// Meshes are turned into solids that keep their material name and take their colour from
        /// their layer; any other entity is added unchanged.
        /// </summary>
        protected void AddEntities(List<Entity> entities, Block block)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                if (entities[i] is Mesh)
                {
                    var solid = ((Mesh)entities[i]).ConvertToSolid();
                    solid.MaterialName = entities[i].MaterialName;
                    solid.ColorMethod = colorMethodType.byLayer;
                    block.Entities.Add(solid);
                }
                else
                    block.Entities.Add(entities[i]);
            }
        }
    }
}
