/* Stand-in of the trail effects: Xft's XWeaponTrail and FXMaker's NcTrailTexture. They keep whether
 * the trail is on, its material or tip size, and draw nothing. */
using System;
using UnityEngine;

namespace Xft
{
	public class XWeaponTrail : MonoBehaviour
	{
		public Material material;

		[NonSerialized]
		public bool isActive;

		public void Activate() {
			isActive = true;
		}

		public void Deactivate() {
			isActive = false;
		}

		public void SetMaterial(Material material) {
			this.material = material;
		}
	}
}

public class NcTrailTexture : MonoBehaviour
{
	public float m_fTipSize = 1;

	[NonSerialized]
	public bool isTrailing;

	/// <summary>Starts a new trail with the current settings.</summary>
	public void InitTrailObject() {
		isTrailing = true;
	}

	/// <summary>Ends the trail; also sent by the engine when the component is disabled.</summary>
	public void OnDisable() {
		isTrailing = false;
	}
}
