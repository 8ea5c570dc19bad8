/*
 * Holds a story chapter's text as one shared string array that other code reads by position. The
 * entries run from the title, a tutorial on the Thanatos power, and speaker names, through
 * dialogue and narration, to skill names, lowercase skill keys, a control hint and puzzle piece
 * labels. Nothing here runs any logic. The only state is the array, which is filled once when the
 * type is first initialized. Most lines are Spanish, a few skill names are Chinese, and the rest
 * stay as English words or internal keys.
 */
using System;
using UnityEngine;

/// <summary>
/// The class derives from MonoBehaviour but has no instance members. Callers reach the text through
/// DlcTextsChin.Chin directly, so the component never has to be attached to a GameObject or
/// instantiated for the strings to exist.
/// </summary>
public class DlcTextsChin : MonoBehaviour {

	/// <summary>
	/// The entries carry no keys, so a caller can find a text only by its position. Inserting,
	/// removing or reordering an entry shifts every later index and silently pairs callers with the
	/// wrong line. An index past the end throws IndexOutOfRangeException. Because the field is
	/// public, static and not readonly, any code can replace the array or overwrite single slots,
	/// and every later reader sees the change. Entries that join literals with
	/// System.Environment.NewLine are still one slot each. For example, index 1 holds both tutorial
	/// sentences with a platform line break between them: "\r\n" on Windows, "\n" elsewhere. So one
	/// lookup yields two display lines, and the next index, 2, is "Mano de Thanatos". The
	/// control-hint entry keeps tokens such as pad_lstick and pad_xbutton inline with its labels,
	/// so any replacement text must keep those tokens spelled exactly the same.
	/// </summary>
	static public string[] Chin = new String[] {
	"Forsaken Book", 
	"Pulsa R1 para activar Thanatos unos instantes, o mantenlo pulsado para alargar su duración." + System.Environment.NewLine
	+"Tu siguiente ataque romperá la guardia de tu rival y tendrá características especiales.",
	
	"Mano de Thanatos",
	
	"-El Sin Nombre puede potenciar cualquier ataque usando la Mano de Thanathos. Pulsa R1 para activar Thanatos unos instantes, o mantenlo pulsado para alargar su duración. El siguiente ataque que realices con Thanathos romperá la guardia de tu rival y tendrá características especiales. Usar Thanathos tiene un coste de Puntos de Muerte. Estos puntos se recuperan lentamente con el tiempo o atacando a tus enemigos.",
	
	"Inquisidor Malakiel",
	
	"Inquisidor De la Vega",
	
	"Inquisidor Crowe",
	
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
	
	"Sin saber aún lo que estaba pasando, intenté salir de La Vigilia por el portal más cercano.",
	
	"El camino hacia el portal de salida estaba sellado. La protección era poderosa, pero eso significaba que el generador que lo sustentaba no debía estar lejos.",
	
	"Se acabaron los juegos, inmortal. El portal está sellado y no saldrás de este lugar.",
	
	"Retírate Inquisidor. No se que crees saber sobre mi, pero te equivocas. No soy el monstruo que tu Orden dice.",
	
	"Lo se. Pero debes caer aquí y ahora. Es demasiado lo que hay en juego.",
	
	"... Necio.",
	
	"Siento la tardanza, Malakiel.",
	
	"Deja que lo intente yo.",
	
	"No eres rival para él, De la Vega. Ahora es mi turno.",
	
	"Basta. Por separado no tenemos ninguna oportunidad.",
	
	"Ya es suficiente. Habéis perdido.",
	
	"Te equivocas. Le hemos dado tiempo más que suficiente.",
	
	"Desaparece en la nada, criatura.",
	
	"Tu... ¡¡¡Caerás!!!",
	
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
	
	"Nos vemos pronto.",
	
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
	
	"进阶闪避",
	"突击",
	"升龙击",
	"NDoubleSlash",
	"鹰袭",
	"精力回复",
	"NUltraSlash",
	"Mastery",
	"流星弹",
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
	"Puzzle Piece 1",
	"Puzzle Piece 2",
	"Puzzle Piece 3",
	"Puzzle Piece 4",
	"Puzzle Piece 5"
	};
}
