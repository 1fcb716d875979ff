using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Jalnovio
{
    /// <summary>
    /// Opens the panels placed under this object (active or not) by id, the name of the panel's
    /// GameObject, and keeps the open ones in a stack: a panel opened over another pauses it, Back
    /// closes the top one and resumes the one below, Close closes them all. Every Open raises
    /// OnShowPanel and every Back or Close raises OnHidePanel.
    /// </summary>
    public class PanelsManager : Singleton<PanelsManager>
    {
        public delegate void PanelAction();
        public static event PanelAction OnShowPanel;
        public static event PanelAction OnHidePanel;

        Stack<BasePanel> openPanels = new Stack<BasePanel>();

        /// <summary>
        /// Returns null when no panel under this object has that name.
        /// </summary>
        public BasePanel GetPanelById(string id)
        {
            foreach (BasePanel panel in GetComponentsInChildren<BasePanel>(true))
            {
                if (panel.name == id)
                {
                    return panel;
                }
            }
            return null;
        }

        public void Open(string panelId)
        {
            Open(GetPanelById(panelId));
        }

        public void Open(BasePanel panel, Dictionary<string, object> panelParams = null)
        {
            if (openPanels.Count > 0)
            {
                openPanels.Peek().Pause();
            }
            openPanels.Push(panel);
            panel.Open(panelParams);
            if (OnShowPanel != null)
            {
                OnShowPanel();
            }
        }

        public void Back()
        {
            openPanels.Pop().Close();
            if (openPanels.Count > 0)
            {
                openPanels.Peek().Resume();
            }
            if (OnHidePanel != null)
            {
                OnHidePanel();
            }
        }

        public void Close()
        {
            while (openPanels.Count > 0)
            {
                openPanels.Pop().Close();
            }
            if (OnHidePanel != null)
            {
                OnHidePanel();
            }
        }

        /// <summary>
        /// Closes the open panels (so the game is unpaused) and loads the scene. Every scene but
        /// "Menu" is a game scene: at the end of its first frame (its Start methods have spawned
        /// the train and the world follows the floating origin), GameEvents.GameSceneLoaded is
        /// raised, so the train's parts hear it and a restored job's GPS route is drawn.
        /// </summary>
        public void OpenScene(string sceneName)
        {
            Close();
            if (sceneName != "Menu")
            {
                SceneManager.sceneLoaded += GameSceneLoaded;
            }
            SceneManager.LoadScene(sceneName);
        }

        static void GameSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            SceneManager.sceneLoaded -= GameSceneLoaded;
            Singleton<GameController>.Instance.StartCoroutine(RaiseGameSceneLoaded());
        }

        static IEnumerator RaiseGameSceneLoaded()
        {
            yield return new WaitForEndOfFrame();
            GameEvents.Instance.GameSceneLoaded();
        }
    }
}
