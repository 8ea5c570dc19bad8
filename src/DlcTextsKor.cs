/*
 * Holds the Korean slot of the chapter's strings in one static array, indexed the same way as the
 * Italian, Japanese and Traditional Chinese arrays. A reader picks a table and then an index, and
 * the same index yields the matching line in each. Apart from the Korean skill names at 79, 80,
 * 81, 83, 84 and 87, the slots hold the same text as the sibling tables. That text includes the
 * English control prompt at 114 and the nmls- and dlc_ keys from 93 on.
 */
using UnityEngine;

/// <summary>
/// Holds no per-object state and implements no Unity messages, so attaching it to a GameObject
/// gives nothing that DlcTextsKor.kor does not already give. The static initializer runs once per
/// load of the type, before the first read. There the Environment.NewLine joins are built, so entry
/// 20 becomes "..." plus the platform's newline plus "Márchate.". The Hangul literals rely on the
/// file keeping an encoding such as UTF-8.
/// </summary>
public class DlcTextsKor : MonoBehaviour {
	/// <summary>
	/// Slots follow the shared order, so the index markers can be checked by counting. From 67,
	/// entries 68 to 78 are the rest of part two, which puts "Ergo Mundus." at 67 + 8 = 75. The
	/// puzzle keys "dlc_PuzzlePiece1" to "dlc_PuzzlePiece5" fill 115 to 119, one slot each in
	/// numeric order. Any insertion, deletion or swap here that is not repeated in the other three
	/// tables makes this language read different lines than they do for the same index. The array
	/// is public, static and writable.
	/// </summary>
	public static string[] kor= new string[]{
		// DLC
		//0
		"Forsaken Book",
		"Pulsa R1 para activar Thanatos unos instantes, o mantenlo pulsado para alargar su duración." + System.Environment.NewLine + "Tu siguiente ataque romperá la guardia de tu rival y tendrá características especiales.",
		//2
		"Mano de Thanatos",
		"-El Sin Nombre puede potenciar cualquier ataque usando la Mano de Thanathos. Pulsa R1 para activar Thanatos unos instantes, o mantenlo pulsado para alargar su duración. El siguiente ataque que realices con Thanathos romperá la guardia de tu rival y tendrá características especiales. Usar Thanathos tiene un coste de Puntos de Muerte. Estos puntos se recuperan lentamente con el tiempo o atacando a tus enemigos.",

		// Malaky Vega Cutscene
		//4
		"Inquisidor Malakiel",
		"Inquisidor De la Vega",
		"Inquisidor Crowe",

		//7
		"Hola, vieja amiga. ",
		"Hace mucho que no nos encontrábamos.",
		"¿Es así? ¿Así es como finalmente acaba?",
		"¿Sabes? Estoy... tan cansado.",
		"Durante mil años he viajado por el mundo..." + System.Environment.NewLine + "viéndolo cambiar y protegiéndolo de aquellos monstruos que lo amenazaban.",
		"Monstruos como yo.",
		"Era tras era me han perseguido. Me han cazado.",
		"Y finalmente lo han conseguido.",
		"¿Tú... tú quieres saber como empezó?",
		"En las profundidades de La Vigilia, entre el mundo real y los sueños.",
		"Como cada siete años, regresé para visitar la tumba de un amigo...",
		"La primera persona que me hizo recordar que también yo, mucho tiempo atrás, había sido humano.",
		"Pero aquella vez había alguien más esperándome.",
		"..." + System.Environment.NewLine + "Márchate.",
		"No eres fácil de encontrar, criatura. Este lugar será tu tumba.",
		"No soy tu enemigo ni el de la humanidad, Inquisidor. No lo intentes.",
		"Me temo que eso no es posible, inmortal.",
		"Como desees.",
		"Ten cuidado. Intentaré contenerme, pero sois... frágiles.",
		"Que absurdo poder...",
		"Intenta retrasarlo todo lo posible. Iré a por los demás.",
		"No será necesario. No saldrá de aquí.",
		"Esto no ha acabado aun, inmortal.",
		"Será mejor que te muevas deprisa. Tratan de encerrarte en esta dimensión.",
		"...",
		
		// Flash Cine Text
		//32
		"Sin saber aún lo que estaba pasando, intenté salir de La Vigilia por el portal más cercano.",
		"El camino hacia el portal de salida estaba sellado. La protección era poderosa, pero eso significaba que el generador que lo sustentaba no debía estar lejos.",
		"Se acabaron los juegos, inmortal. El portal está sellado y no saldrás de este lugar.",
		"Retírate Inquisidor. No se que crees saber sobre mi, pero te equivocas. No soy el monstruo que tu Orden dice.",
		"Lo se. Pero debes caer aquí y ahora. Es demasiado lo que hay en juego.",
		
		// Part 3
		"... Necio.",
		"Siento la tardanza, Malakiel.",
		"Deja que lo intente yo.",
		"No eres rival para él, De la Vega. Ahora es mi turno.",
		"Basta. Por separado no tenemos ninguna oportunidad.",
		"Ya es suficiente. Habéis perdido.",
		"Te equivocas. Le hemos dado tiempo más que suficiente.",
		"Desaparece en la nada, criatura.",
		"Tu... ¡¡¡Caerás!!!",
		
		//46
		"...",
		"No vas a sobrevivir, Inquisidor. Estas destrozado.",
		"¿Debería felicitarte? Al menos me has hecho sangrar.",
		"La victoria es nuestra, inmortal.",
		"Tu sacrificio merecerá la pena, Malakiel.",
		"...",
		"Ha pasado mucho tiempo.",
		"Te reconocí antes, junto a la tumba. ¿Vuelves a usar el cuerpo de los muertos?",
		"¿No te gusta mi nuevo aspecto? Es la carcasa vacía más cercana que tenía a mano. Me hubiera gustado algo más estético... pero no se puede pedir todo, ¿verdad?",
		"..." + System.Environment.NewLine + "¿Por qué estas aquí?",
		"No conozco todos los detalles, pero este ataque no tenía el objetivo de destruirte. Sé que se han llevado exactamente lo que quieren de ti. Un poco de tu sangre. La usarán para liberarle.",
		"¿Liberarle?.",
		"Sabes de quien hablo. Hace setecientos años se usó tu sangre y la de la Primera Santa para sellarlo. El antiguo enemigo. La entidad que hizo que todos, luz y tinieblas, nos uniéramos para detenerle.",
		"Baal, La Puerta del Infierno.",
		"Necedades. La Inquisición sabe perfectamente de lo que es capaz. Ellos mismos se han ocupado de mantener el sello de baal en perfecto estado. E incluso si quisieran, no serian capaces de destruirlo.",
		"Piensan que pueden controlarlo... usarlo de algún modo para evitar que el mundo se vaya al traste. Y ambos sabemos que eso no puede salir bien, ¿verdad?",
		"¿Y debería creerte? ¿A ti, criatura manipuladora? Tú sólo creas caos.",
		"Lo que espero es que creas que tengo tan poco interés como tu en que Baal regrese. O al menos, no así. ¿Acaso has olvidado que os ayudé a detenerlo en el pasado? Compartimos objetivo, otra vez.",
		"...",
		"Haz lo que veas apropiado. No puedo forzarte a nada... Pero ambos sabemos lo que vas a hacer, ¿verdad?",
		// Final Cutscene
		"Nos vemos pronto.",
		
		//67 DLC Part 2
		"..." + System.Environment.NewLine + "Tch...",
		"Odio admitirlo, pero tenía razón.",		
		"Pasé los siguientes meses buscando indicios de los planes de La Inquisición y la Orden de Nathaniel. Eran tiempos convulsos. Con el mundo al borde de la guerra, pude moverme con facilidad sin llamar la atención.",
		"Pieza a pieza fui montando el gran rompecabezas, y cada me conducía a un artefacto llamado Byblos, un libro antiguo que contenía la sangre de la Primera Santa, la otra pieza clave en el regreso de Baal.",
		"Finalmente, casi ya demasiado tarde, descubrí que el ritual de resurrección se estaba llevando a cabo en las afueras de una pequeña ciudad en las montañas llamada Ryulen.",
		"Me dirigí allí velozmente, esperando que al menos podría detenerlo antes de que llegase a su fin.",
		"Mientras me acercaba, pude notarlo bien... En aquel lugar había algo más. Un poder desgarrador, tan fuerte y altivo que ni siquiera se molestaba en ocultarlo.",
		"Había oído hablar de él.",
		"Ergo Mundus.",
		"Algunos le llamaban el Mesías Oscuro, una entidad de poder sin igual que en el pasado estuvo a punto de provocar una guerra entre las criaturas sobrenaturales y la humanidad. ",
		"Nuestros caminos nunca se cruzaron, pero por lo que sé acabó encerrado en un libro y controlado por el ejecutor definitivo de Nathaniel.",	
		"Si es la pieza final de ",


		// DLC3 Skills
		"향상된 회피",
		"돌진",
		"사출",
		"NDoubleSlash",
		"내려찍기",
		"기 재생력",
		"NUltraSlash",
		"Mastery",
		"공중 광선",
		"NBufo",
		"NAtakArea",
		"NZeonRegen",
		"NBeamCargado",
		"NVidaRegen",
		
		"nmls-assaultlv1",
		"nmls-launcherlv1",
		"nmls-dslashlv1",
		"nmls-dslashlv2",
		"nmls-dslashlv3",
		"nmls-divelv1",
		"nmls-ultraslashlv1",
		"nmls-ultraslashlv2",
		"nmls-masterylv1",
		"nmls-masterylv2",
		"nmls-airbeamlv1",
		"nmls-bufflv1",
		"nmls-bufflv2",
		"nmls-manomuertelv1",
		"nmls-zeonregenlv1",
		"nmls-zeonregenlv2",
		"nmls-zeonregenlv3",
		"nmls-chargedbeamlv1",
		"nmls-chargedbeamlv2",
		"nmls-hpregenlv1",
		"nmls-hpregenlv2",
		
		"pad_lstick Move pad_xbutton Pick / Place pad_bbutton Leave",
		
		"dlc_PuzzlePiece1",
		"dlc_PuzzlePiece2",
		"dlc_PuzzlePiece3",
		"dlc_PuzzlePiece4",
		"dlc_PuzzlePiece5"	
	};
}
