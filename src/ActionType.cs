/// <summary>
/// Lists cutscene step kinds numbered from 0: camera and animation playback, text, fades, player
/// and enemy visibility, object activation, skip control, music, ambient colour and shadow
/// distance. Many come as once/loop or show/hide pairs, and the last one, TyppingText, is 40.
/// </summary>
public enum ActionType
{
	PlayCameraOnce=0,
	PlayCameraLoop,
	SetText,
	SetOptionText,
	SendMessage,
	HideGuiText,
	
	PlayAnimationOnce,
	PlayAnimationLoop,
	LeftModelAnim,
	RightModelAnim,
	LeftModelOff,
	RightModelOff,
	
	FadeIn,
	FadeOut,
	HidePlayerMesh,
	RestorePlayerMesh,
	
	ActivateGameObject,
	DeactivateGameObject,
	ForceFinish,
	ShowInfNSupBars,
	HideInfNSupBars,
	
	TeleportPlayerHere,
	ActivateAnimCondition,
	ActivateAnimConditionAndWait,
	MovePlayerHere,
	LookHere,
	
	SetRandomOption,
	
	HideEnemiesMesh,
	ShowEnemiesMesh,
	
	ArtisticFadeIn,
	ArtisticFadeOut,
	BlockSkip,
	AllowSkip,
	
	InstantiateGob,
	SetMusic,
	SetBattleMusic,
	SetMainMusic,
	
	SetAmbientSkyColor,
	SetOrigAmbientSkyColor,
	
	SetShadowDistance,
	TyppingText,
}
