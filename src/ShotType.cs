/*
 * Says how MultipleBeam picks a slot for each beam: EnOrden in order, wrapping around; Aleatorio at
 * random; PorRayo by the beam's own prefab index.
 */
public enum ShotType
{
	EnOrden = 0,
	Aleatorio,
	PorRayo
};
