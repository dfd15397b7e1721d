using System;
using System.Collections;
using System.IO;
using Ez.DataManager.Prefs;
using UnityEngine;

namespace CalleRio
{
    /// <summary>
    /// Preview images of puzzles: the progress mesh rendered through the preview camera into a
    /// square texture, kept on disk (one file per puzzle in the cache folder) and in the memory
    /// cache as the caller asks.
    /// </summary>
    public class GamePreview : Singleton<GamePreview>
    {
        public enum Caching
        {
            None,
            Disk,
            All
        }

        private const int WarmupSize = 256;

        public Camera PreviewCamera;
        public MeshFilter PreviewModel;
        public Texture2D FrameOverlay;

        private static string CacheFolder => Path.Combine(Application.temporaryCachePath, "previews");

        private static string CachePath(PuzzleProperties props) => Path.Combine(CacheFolder, props.GameId + ".png");

        /// <summary>
        /// Calls back on a later frame; None renders anew and keeps nothing, Disk reuses and keeps
        /// the file, All also uses and fills the memory cache.
        /// </summary>
        public void GetTexture(PuzzleProperties props, int size, Caching caching, Action<Texture2D> callback)
        {
            StartCoroutine(Load(props, size, caching, callback));
        }

        public void GetTextureWithPromoFrame(PuzzleProperties props, int size, Action<Texture2D> callback)
        {
            GetTexture(props, size, Caching.None, image =>
            {
                callback(FrameOverlay != null ? Util.CombineTextures(image, Util.ResizeTexture(FrameOverlay, size, size)) : image);
            });
        }

        /// <summary>
        /// Drops the puzzle's file and memory entry, so the next request shows fresh progress.
        /// </summary>
        public void ClearDiskCache(PuzzleProperties props)
        {
            if (File.Exists(CachePath(props)))
            {
                File.Delete(CachePath(props));
            }

            MemoryCache.Shared.Delete(props.GameId);
        }

        /// <summary>
        /// Renders the first category's puzzles to the disk cache once per install; returns false,
        /// without calling back, when that was done before.
        /// </summary>
        public bool CacheWarmup(Action onComplete)
        {
            if (EzPrefs.Load(false, "PreviewCacheWarmedUp"))
            {
                return false;
            }

            StartCoroutine(Warmup(onComplete));
            return true;
        }

        private IEnumerator Warmup(Action onComplete)
        {
            foreach (var puzzle in Toolbox.Shared.PuzzleConfig.Categories[0].Puzzles)
            {
                yield return Load(puzzle, WarmupSize, Caching.Disk, null);
            }

            EzPrefs.Save(true, "PreviewCacheWarmedUp");
            onComplete();
        }

        private IEnumerator Load(PuzzleProperties props, int size, Caching caching, Action<Texture2D> callback)
        {
            yield return null;

            Texture2D texture = null;
            if (caching == Caching.All)
            {
                texture = MemoryCache.Shared.Get(props.GameId) as Texture2D;
            }

            if (texture == null && caching != Caching.None && File.Exists(CachePath(props)))
            {
                texture = new Texture2D(size, size);
                // A file of another size is rendered again at the asked size.
                if (!texture.LoadImage(File.ReadAllBytes(CachePath(props))) || texture.width != size)
                {
                    texture = null;
                }
            }

            if (texture == null)
            {
                texture = Render(props, size);
                if (texture != null && caching != Caching.None)
                {
                    Directory.CreateDirectory(CacheFolder);
                    File.WriteAllBytes(CachePath(props), texture.EncodeToPNG());
                }
            }

            if (texture != null && caching == Caching.All)
            {
                MemoryCache.Shared.Set(props.GameId, texture);
            }

            callback?.Invoke(texture);
        }

        /// <summary>
        /// Frames the progress mesh with the orthographic preview camera and reads the render back,
        /// as WorldSnapShot does for islands.
        /// </summary>
        private Texture2D Render(PuzzleProperties props, int size)
        {
            var mesh = MeshData.Load(props);
            if (mesh == null)
            {
                return null;
            }

            var progress = new ProgressData(props.GameId, mesh.Mesh);
            PreviewModel.mesh = progress.ProgressMesh;

            var bounds = progress.ProgressMesh.bounds;
            PreviewCamera.orthographic = true;
            PreviewCamera.orthographicSize = Mathf.Max(bounds.extents.x, bounds.extents.y) * 1.1f;
            PreviewCamera.transform.position = PreviewModel.transform.TransformPoint(bounds.center) + Vector3.back * 10f;

            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            var renderTexture = RenderTexture.GetTemporary(size, size, 24);
            var previous = RenderTexture.active;
            PreviewCamera.targetTexture = renderTexture;
            PreviewCamera.Render();
            RenderTexture.active = renderTexture;
            texture.ReadPixels(new Rect(0, 0, size, size), 0, 0);
            texture.Apply();
            RenderTexture.active = previous;
            PreviewCamera.targetTexture = null;
            RenderTexture.ReleaseTemporary(renderTexture);
            return texture;
        }
    }
}
