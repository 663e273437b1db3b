/*
 * Specializes the Eyeshot progress bar so it starts hidden and exposes a public Draw that passes
 * the scene parameters straight to the base drawing.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Control;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;

namespace Seltevik.Simulation
{
    public class MyProgressBar : ProgressBar
    {
        public MyProgressBar()
        {
            Visible = false;
        }


        public void Draw(DrawSceneParams myParams)
        {
            base.Draw(myParams);
        }
    }
}
