/*
 * Holds only a nested enum of bot player identifiers inside an otherwise empty MonoBehaviour.
 */
using UnityEngine;

public class BotData : MonoBehaviour
{
	/// <summary>
	/// Members take implicit values from 0 upward in declared order, so inserting or reordering
	/// entries shifts the number of every later one.
	/// </summary>
	public enum BotPlayers
	{
		Sunnyboy19, Fetzi, HoneyBunny, Belenus, Scotty, Celestino,
		Minister, Rayna, Antonin, Michelangela, Patricija, Duuude,
		Czeslaw, Iron, BambangBAM, Chantal, Prince, UnknownMRX,
		BurningDesert, RavenClaw, Odilia, Arthur, Baldwin, Yevgeniy, Belinda,
		Glen, Sigrun, Pepin, Stefania, Emanuel, Eddi, Sofia, Mallory, Ertan,
		Snorre, August, Henrike, Pedro, Amelia, Nanananana, Helgi, Pearle,
		Martina, Soeren, Erich, Gerhard, Jenny, Johann, Lilli, Maria, Marcel,
		Ralf, Katharina, Yvonne, Susanne, Silke, Max, Claudie, Alex, Jens,
		Phill, Stefano, Ines, Marina, Mia, Flo, Christian, Jürgen, Kathrin,
		Rob, Johanna, Leonie, Dirk, Simone, David, Uwe, Anna, Toddi, Jana,
		Andrea, Vanessa, Sabbi, Julia, Tim, Thomas, Daniela, Patrick, Wolf,
		Eric, Karo, Laura, Lian, Cong, Charles, Mark, Evelyn, Vitaly, Basil,
		Iggy, Lee, Stefan
	};
}
