using UnityEngine;

namespace CalleRio
{
    /// <summary>
    /// Sound effects and music by clip name, loaded from Resources/Audio; the preferences decide
    /// whether they are heard.
    /// </summary>
    public class Audio : MonoBehaviour
    {
        private AudioSource theSoundSource;
        private AudioSource theMusicSource;

        private void Awake()
        {
            theSoundSource = gameObject.AddComponent<AudioSource>();
            theMusicSource = gameObject.AddComponent<AudioSource>();
            theMusicSource.loop = true;
        }

        public void PlaySound(string clipName)
        {
            if (Toolbox.Shared.Preferences.Sound)
            {
                theSoundSource.PlayOneShot(Resources.Load<AudioClip>("Audio/" + clipName));
            }
        }

        public void PlayRandomSound(params string[] clipNames)
        {
            PlaySound(clipNames[Random.Range(0, clipNames.Length)]);
        }

        /// <summary>
        /// The clip is kept while music is off, so turning music on plays it again.
        /// </summary>
        public void PlayMusic(string clipName)
        {
            theMusicSource.clip = Resources.Load<AudioClip>("Audio/" + clipName);
            if (Toolbox.Shared.Preferences.Music)
            {
                theMusicSource.Play();
            }
        }

        public void SetSoundEnabled(bool isEnabled)
        {
            if (!isEnabled)
            {
                theSoundSource.Stop();
            }
        }

        public void SetMusicEnabled(bool isEnabled)
        {
            if (isEnabled && theMusicSource.clip != null)
            {
                theMusicSource.Play();
            }
            else
            {
                theMusicSource.Stop();
            }
        }
    }
}
