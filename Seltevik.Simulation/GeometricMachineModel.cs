/*
 * Declares a public simulation class whose only member is a parameterless constructor that does no
 * work, so an instance holds no state.
 */
using Seltevik.Config;
using Seltevik.Simulation.Components;
using devDept.Graphics;
using devDept.Eyeshot;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Rendered;
using devDept.Eyeshot.Translators;
using MathNet.Numerics.LinearAlgebra.Complex;
using Newtonsoft.Json.Linq;
using System.Numerics;

namespace Seltevik.Simulation
{
    public class GeometricMachineModel
    {


        public GeometricMachineModel()
        {

        }
    }
}
