/*
 * Shows one world in the creation overview. Set fills the icon and localized name and greys the
 * button for a locked world. The enter button opens the world only when it is unlocked.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CalleRio
{
	public class CreationOverviewItem : MonoBehaviour
	{
		public Image ImageView;
		public GameObject Button;

		/// <summary>
		/// Set must run before a click, or the click handler has no world to check.
		/// </summary>
		private WorldData theWorldData;

		public void Set(WorldData worldData)
		{
			this.theWorldData = worldData;
			this.ImageView.sprite = worldData.Icon;
			this.Button.transform.Find("Label").gameObject.SetTMPComponentText(worldData.NameKey.Localized());

            if ( worldData.IsLocked )
            {
                this.Button.transform.Find("Background").GetComponent<Image>().color = Util.HexToColor( 0xB6B7AF );
            }
        }

		public void OnEnterButtonClick()
		{
            if ( this.theWorldData.IsLocked == false )
            {
                Singleton<Toolbox>.Shared.CreationManager.OpenWorld(this.theWorldData);
            }
		}
	}
}
