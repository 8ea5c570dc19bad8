/*
 * The player's options: volumes, HUD flags and camera behaviour. One shared instance is made on
 * first use of Instance, so every reader sees the same values; PersistentData loads them into it
 * and saves them from it. DeleteInstance drops it, so the next use starts again from the defaults.
 */
public class GameConfig
{
	private static GameConfig instance;

	public static GameConfig Instance
	{
		get
		{
			if (instance == null)
				instance = new GameConfig();
			return instance;
		}
	}

	public static void DeleteInstance()
	{
		instance = null;
	}

	// 0.5 is what PersistentData loads when no volume is stored.
	public float SfxVolume = 0.5f;
	public float VoiceVolume = 0.5f;
	public float MusicVolume { get; private set; } = 0.5f;

	/// <summary>
	/// Factor on sound effects and music that MusicHandler lowers while ambient sound is reduced
	/// and brings back to 1.
	/// </summary>
	public float SfxMusicVolumes = 1f;

	public bool showEnemyDamages = true;
	public bool showPlayerDamages = true;
	public bool showMinimap = true;
	public bool showEnemyLifebars = true;
	public bool autoRotateCam = true;
	public bool smoothCamMov = true;

	public void SetMusic(float newVolume)
	{
		MusicVolume = newVolume;
	}
}
