/*
 * Renders a square snapshot of a scene through a second camera and hands the finished Texture2D to
 * a caller-supplied callback. Both public entry points bundle their arguments into a RenderData
 * and call Render, which draws into a temporary render texture and copies it into a new texture.
 * It can then blend FrameOverlay onto that texture. The callback runs before Render returns, and
 * it receives null when either camera is missing.
 */
using System;
using UnityEngine;

namespace CalleRio
{
  public class WorldSnapShot : Singleton<WorldSnapShot>
  {

		public Texture2D FrameOverlay;

    public void GetTextureWithPromoFrame( Camera worldCam, Camera snapshotCam, int textureWidth, Action<Texture2D> callback )
    {

      var data = new RenderData( worldCam, snapshotCam, true, textureWidth, callback );
      Render( data );

    }

    public void GetWorldSnapshot( Camera worldCam, Camera snapshotCam, int textureWidth, Action<Texture2D> callback )
    { 

      var data = new RenderData( worldCam, snapshotCam, false, textureWidth, callback );
      Render( data );

    }

    void Render( RenderData renderData )
    {
      Texture2D texture = null;

      if ( renderData.SnapshotCam != null && renderData.WorldCam != null )
      {

        // Width is passed for both sides, so the output is always square.
        texture = CreateNewTexture( renderData.Width, renderData.Width );

        Camera cmRenderTexture = renderData.SnapshotCam;
        RenderTexture currentRenderTexture = RenderTexture.GetTemporary( texture.width, texture.height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB, 4 );


        // Fix discrepancy in fields of view
        float fovToFit = renderData.WorldCam.fieldOfView * renderData.WorldCam.aspect;
        // Make some of the total discrepancy fit within the target camera screen by slightly increasing the FOV of the camera
        fovToFit += ( renderData.WorldCam.fieldOfView - fovToFit ) / 2.5f;

        cmRenderTexture.targetTexture = currentRenderTexture;
        cmRenderTexture.fieldOfView = fovToFit;
        cmRenderTexture.forceIntoRenderTexture = true;
        cmRenderTexture.Render();

        RenderTexture tmp = RenderTexture.active;
        // ReadPixels copies from the active render texture, so the previous one is saved and
        // restored afterwards.
        RenderTexture.active = currentRenderTexture;

        texture.ReadPixels( new Rect( 0f, 0f, currentRenderTexture.width, currentRenderTexture.height ), 0, 0 );
        texture.Apply( false, false );

        RenderTexture.active = tmp;

				// Release temps
	      cmRenderTexture.targetTexture = null;
		    RenderTexture.ReleaseTemporary ( currentRenderTexture );

				if(renderData.WithFrame) {
					DrawOverlay(texture , FrameOverlay);
				}

        renderData.Callback( texture );
      }
      else
      {
        Debug.LogWarning( "[WorldSnapShot] Missing camera reference(s)!" );
        renderData.Callback( null );
      }
    }

    Texture2D CreateNewTexture( int width, int height )
    {
      var texture = new Texture2D( width, height, TextureFormat.RGB24, false, false );
      texture.filterMode = FilterMode.Bilinear;
      texture.wrapMode = TextureWrapMode.Clamp;
      return texture;
    }

		void DrawOverlay(Texture2D background, Texture2D watermark) {

			var width = watermark.width;
			var height = watermark.height;
			// The loop covers the overlay's size, starting at the bottom-left origin. An alpha of
			// 1 replaces the background pixel, and 0 keeps it.
			for (var x=0; x<width; x++) {
				for (var y=0; y<height; y++) {
					var bgColor = background.GetPixel(x,y);
					var wColor = watermark.GetPixel(x,y);

					var final_color = Color.Lerp(bgColor, wColor, wColor.a/1.0f);

					background.SetPixel(x,y,final_color);
				}
			}
			// Uploads the changed pixels before the texture is handed to the callback.
			background.Apply();
		}

    /// <summary>
    /// Holds one request's arguments, all set once by the constructor.
    /// </summary>
    class RenderData
    {
      public Camera WorldCam { get; private set; }
      public Camera SnapshotCam { get; private set; }

      public int Width { get; private set; }
      public Action<Texture2D> Callback { get; private set; }
      public bool WithFrame { get; private set; }

      public RenderData( Camera worldCam, Camera snapshotCam, bool withFrame, int width, Action<Texture2D> callback )
      {
        this.WorldCam = worldCam;
        this.SnapshotCam = snapshotCam;
        this.Width = width;
        this.Callback = callback;
        this.WithFrame = withFrame;
      }
    }
  }
}
