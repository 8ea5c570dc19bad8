/// <summary>
/// Numbers defence flags 0 to 16, matching the hex notes beside each member. Most come as a state
/// followed by its opposite, such as Acumulacion 4 and NoAcumulacion 5, or Unbreakable 13 and
/// Breakable 14.
/// </summary>
public enum DefenseType
{
	Vulnerable=0,			// 0x00000000 --> Vulnerable
	Invulnerable,			// 0x00000001 --> Invulnerable
	Imparable,				// 0x00000002 --> Imparable
	Parable,				// 0x00000003 --> Parable
	Acumulacion,			// 0x00000004 --> Acumula ataques
	NoAcumulacion,			// 0x00000005 --> Deja de acumular ataques
	Parada,					// 0x00000006 --> Tiene animación de parada
	NoParada,				// 0x00000007 --> No tiene animación de parada
	/// <summary>
	/// QuitarTodo and the four Solo values, 9 to 12, stand outside the on/off pairs.
	/// </summary>
	QuitarTodo,				// 0x00000008 --> Quita todos los defensetype y los guarda
	SoloErgo,				// 0x00000009 --> Para que solo addChild() con ergo
	SoloBearer,				// 0x0000000A --> Para que solo addChild() con bearer
	SoloRandom,				// 0x0000000B --> Para que solo addChild() con randomChar
	SoloAmbos,				// 0x0000000C --> Para que solo addChild() con ergo y bearer
	Unbreakable,			// 0x0000000D --> No se parte
	Breakable,				// 0x0000000E --> Se parte
	Bloquea,				// 0x0000000F --> Bloquear ataques random
	NoBloquea,				// 0x00000010 --> No bloquear ataques random
};
