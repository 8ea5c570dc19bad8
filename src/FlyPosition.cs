/*
 * Lists six Altura_ options, numbered 0 to 5 in declaration order.
 */
using UnityEngine;

public enum FlyPosition
{
	Altura_Jugador=0,
	Altura_JugadorPlus,
	Altura_Inicial,
	Altura_InicialPlus,
	Altura_Carga,
	Altura_InicialBaja,
};
