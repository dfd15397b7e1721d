/*
 * Singleton holding the main canvas, the UI camera and a PlayMaker FSM that other code sends
 * events to.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace CalleRio
{
    public class UI : Singleton<UI>
    {
        public Rect ScreenBounds { get; private set; }

        public Canvas Canvas;
        public Camera UICamera;
        public PlayMakerFSM fsm;

        protected override void Awake()
        {
            base.Awake();

            if (gameObject.name == "Destroyed")
                return;

            // Captured once in pixels at Awake; later resolution or orientation changes are not
            // reflected.
            ScreenBounds = new Rect(0, 0, Screen.width, Screen.height);
        }
    }
}
