/*
 * The skill video player of the PS4 build. Nothing uses it on this platform.
 */
using UnityEngine;

public class PS4VideoPlaybackLauncher : MonoBehaviour {
}
