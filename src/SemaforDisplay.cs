/*
 * Shows a signal aspect on up to three light renderers. The nested SemaforCompleteLights builds a
 * shared table of five aspects once, indexed in the order of SemaforState.Signal, and each aspect
 * gives a material and a blink flag for every lamp. SetSignal stops any running blinking, copies
 * the chosen aspect's materials onto the renderers and starts a half-second on/off coroutine for
 * each blinking lamp. On destruction the display removes itself from the trigger it is attached
 * to.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SemaforDisplay : MonoBehaviour
{
    /// <summary>
    /// One lamp setting: the material it shows and whether it blinks.
    /// </summary>
    public class SemaforSingleLight
    {
        public Material material;
        public bool pulsate;
        public SemaforSingleLight(Material material, bool pulsate)
        {
            this.material = material;
            this.pulsate = pulsate;
        }
        /// <summary>
        /// Copy constructor; the new lamp shares the same Material reference.
        /// </summary>
        public SemaforSingleLight(SemaforSingleLight light)
        {
            material = light.material;
            pulsate = light.pulsate;
        }
    }


    /// <summary>
    /// One full aspect: a signal value plus three lamp settings. light[0] drives Light1, light[1]
    /// drives Light2 and light[2] drives Light3.
    /// </summary>
    public class SemaforCompleteLights
    {
        private static Material greenMaterial;
        private static Material yellowMaterial;
        private static Material redMaterial;

        public SemaforState.Signal signal;
        public static SemaforCompleteLights[] LightCompletes;
        public SemaforSingleLight[] light = new SemaforSingleLight[3] { null, null, null };
        /// <summary>
        /// Reads the first three entries of the given array, so it needs at least three.
        /// </summary>
        public SemaforCompleteLights(SemaforState.Signal signal, SemaforSingleLight[] light)
        {
            this.signal = signal;
            this.light[0] = light[0];
            this.light[1] = light[1];
            this.light[2] = light[2];
        }
        public SemaforCompleteLights(SemaforState.Signal signal, SemaforSingleLight l1, SemaforSingleLight l2, SemaforSingleLight l3)
        {
            this.signal = signal;
            light[0] = l1;
            light[1] = l2;
            light[2] = l3;
        }

        /// <summary>
        /// Makes Initialise load materials and build the table only on its first call; later calls
        /// return at once.
        /// </summary>
        private static bool initialised = false;
        public static void Initialise()
        {
            if (initialised)
                return;
            if(waitForHalfASeconds == null)//tak wydaje się być szybciej, bo nie za każdym razem tworzymy obiekt tej samej klasy
            {
                waitForHalfASeconds = new WaitForSeconds(0.5f);
            }
            // Materials come from a Resources folder; Resources.Load returns null for a missing
            // asset.
            greenMaterial = Resources.Load<Material>("Semaphores/semaphoreGreen");
            yellowMaterial = Resources.Load<Material>("Semaphores/semaphoreYellow");
            redMaterial = Resources.Load<Material>("Semaphores/semaphoreRed");
            SemaforSingleLight gl0 = new SemaforSingleLight(greenMaterial, false);
            SemaforSingleLight gl1 = new SemaforSingleLight(greenMaterial, true);
            SemaforSingleLight yl0 = new SemaforSingleLight(yellowMaterial, false);
            SemaforSingleLight yl1 = new SemaforSingleLight(yellowMaterial, true);
            SemaforSingleLight rl0 = new SemaforSingleLight(redMaterial, false);
            SemaforSingleLight rl1 = new SemaforSingleLight(redMaterial, true);
            // Each index must equal the integer value of its Signal, Clear 0 through Stop 4,
            // because SemaforState looks aspects up by casting the signal to int. For example,
            // index 1 is ApproachLimited: yellow steady, green blinking, red steady.
            LightCompletes = new SemaforCompleteLights[5] {
                new SemaforCompleteLights(SemaforState.Signal.Clear,gl0,rl0,rl0),
                new SemaforCompleteLights(SemaforState.Signal.ApproachLimited, yl0, gl1,rl0),
                new SemaforCompleteLights(SemaforState.Signal.ApproachMedium,  yl0, gl0, rl0),
                new SemaforCompleteLights(SemaforState.Signal.ApproachSlow, yl0, yl0,rl0),
                new SemaforCompleteLights(SemaforState.Signal.Stop, rl0,rl0,rl0)
            };

            initialised = true;
        }
    }

    public Renderer Light1;
    public Renderer Light2;
    public Renderer Light3;

    /// <summary>
    /// Static, so a single WaitForSeconds instance serves every blinking coroutine of every
    /// display.
    /// </summary>
    private static WaitForSeconds waitForHalfASeconds;

    public bool revertedDirection = false;
    /// <summary>
    /// In this class it is used only to unregister the display in OnDestroy.
    /// </summary>
    public SemaforTrigger trigger = null;

    public void SetSignal(SemaforCompleteLights complete)
    {
        // Stopping all coroutines first ends blinking from the previous aspect. A null aspect
        // therefore only stops blinking and leaves the materials as they were.
        StopAllCoroutines();
        if(complete == null)
        {
            return;
        }
        Light1.material = complete.light[0].material;
        if (complete.light[0].pulsate)
        {
            StartCoroutine(PulsateCoroutine(Light1.GetComponent<MeshRenderer>()));
        }
        Light2.material = complete.light[1].material;
        if (complete.light[1].pulsate)
        {
            StartCoroutine(PulsateCoroutine(Light2.GetComponent<MeshRenderer>()));
        }
        else
        {
            // A steady second lamp is switched back on, since a stopped blink may have left it
            // hidden.
            Light2.GetComponent<MeshRenderer>().enabled = true;
        }
        // Light3 may be unassigned on two-lamp models; the aspect's third entry is then ignored.
        if (Light3 == null)
            return;
        Light3.material = complete.light[2].material;
        if (complete.light[2].pulsate)
        {
            StartCoroutine(PulsateCoroutine(Light3.GetComponent<MeshRenderer>()));
        }
    }
    private void OnDestroy()
    {
        if (trigger != null)
        {
            // Removing itself keeps the trigger from holding a destroyed display.
            trigger.Remove(this);
        }
    }

    /// <summary>
    /// Alternates the renderer's enabled state every half second, hiding it first. It runs until
    /// SetSignal calls StopAllCoroutines or the object is disabled or destroyed.
    /// </summary>
    IEnumerator PulsateCoroutine(Renderer ren)
    {
        bool on = true;
        while (true)
        {
            if (on)
            {
                on = false;
            }
            else
            {
                on = true;
            }
            ren.enabled = on;
            if (waitForHalfASeconds == null)//tak wydaje się być szybciej, bo nie za każdym razem tworzymy obiekt tej samej klasy
            {
                waitForHalfASeconds = new WaitForSeconds(.5f);
            }
            yield return waitForHalfASeconds;
        }
    }

}
