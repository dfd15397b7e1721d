/*
 * Writes localized strings into text objects, pairing keys and objects by index, on Start and on
 * each later UpdateLoca call.
 */
using System;
using UnityEngine;

namespace CalleRio
{
    public class Loca : MonoBehaviour
    {
        public string[] keys;
        public GameObject[] textObjects;

        void Start()
        {
            UpdateLoca();
        }

        public void UpdateLoca()
        {
            // If the two array lengths differ, an error is logged and no text is changed.
            if(textObjects.Length != keys.Length)
            {
                Debug.LogError("[Loca] Amount of text objects needs to be equal to the amount of loca keys specified");
                return;
            }
            for(int i = 0; i < textObjects.Length; i++)
            {
                // A key can carry arguments after a pipe, comma separated: "title|a,b" looks up
                // "title" with arguments a and b. Without a pipe the arguments are null, and text
                // after a second pipe is dropped.
                string[] comps      = keys[i].Split('|');
                string key          = comps[0];
                string[] arguments  = (comps.Length > 1) ? comps[1].Split(',') : null;
                string localized    = LocaManager.Shared.Get(key, arguments);

                textObjects[i].SetTMPComponentText(localized);
            }
        }
    }
}
