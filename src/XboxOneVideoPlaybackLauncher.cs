/*
 * The skill video player of the Xbox One build. Nothing uses it on this platform.
 */
using UnityEngine;

public class XboxOneVideoPlaybackLauncher : MonoBehaviour {
}
