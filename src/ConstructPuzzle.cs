/*
 * Runs a 3x3 tile board and a five-slot tray. The player moves a cursor over board squares (index
 * = row * 3 + column) or tray slots, lifts a tile, carries it and sets it on a square, and tiles
 * are previewed live by moving their parent transforms. Placing or lifting a tile reruns a flood
 * fill from the fixed anchor on square 7 through each tile's neighbour tables: a square that newly
 * links shows its map piece, and one that loses its link hides it. Awake restores saved placements
 * silently, OnEnable opens the board, and Exit closes it, saves each tile's square and deactivates
 * the object. Every method shares the cursor state (currentPlancha, selectedColocable,
 * inColocables, pickingColocable) and the two occupancy arrays, and these must stay in step.
 */
using UnityEngine;
using cakeslice;

public class ConstructPuzzle : MonoBehaviour
{
	/// <summary>
	/// Entries 0-8 are the board squares and 9-13 the tray slots (9 + slot); a lit plate is also
	/// raised.
	/// </summary>
	public Outline[] planchas = new Outline[14];
	public Transform[] colocablesPositions = new Transform[9];
	/// <summary>
	/// Tiles are moved through their parent transform, and their emission colour shows whether they
	/// are linked to the anchor.
	/// </summary>
	public Renderer[] colocables = new Renderer[5];
	/// <summary>
	/// One per tile, always given the same outline colour as that tile.
	/// </summary>
	public Outline[] planchaColocables = new Outline[5];

	/// <summary>
	/// Unlock switch per tile; PS_NULL makes the tile available from the start.
	/// </summary>
	public E_PSwitchs[] switchsColocables = new E_PSwitchs[5];
	/// <summary>
	/// Per tile, the saved value is its square index + 1, so 0 means the tile is not on the board.
	/// </summary>
	public E_PSwitchs[] positionSave = new E_PSwitchs[5];
	/// <summary>
	/// Per tile, one bool table per direction, indexed by the neighbouring tile's index; the anchor
	/// counts as tile 5, and an index past a table's length never links.
	/// </summary>
	public ColocableConections[] conections = new ColocableConections[5];
	public FollowCamera cameraZone;
	public GameObject visibilityManager;
	public Color[] colors;
	
	/// <summary>
	/// Map piece each tile reveals on square 0, indexed by tile; the next arrays cover squares 1 to
	/// 8.
	/// </summary>
	public GameObject[] mapsAtSquare1 = new GameObject[5];
	public GameObject[] mapsAtSquare2 = new GameObject[5];
	public GameObject[] mapsAtSquare3 = new GameObject[5];
	public GameObject[] mapsAtSquare4 = new GameObject[5];
	public GameObject[] mapsAtSquare5 = new GameObject[5];
	public GameObject[] mapsAtSquare6 = new GameObject[5];
	public GameObject[] mapsAtSquare7 = new GameObject[5];
	public GameObject[] mapsAtSquare8 = new GameObject[5];
	public GameObject[] mapsAtSquare9 = new GameObject[5];

	/// <summary>
	/// Per square, the interact area whose cutscene reveals that square's map piece.
	/// </summary>
	public InteractArea[] camPoints = new InteractArea[9];

	/// <summary>
	/// Index of the cutscene action whose target is replaced by the map piece before the cutscene
	/// plays.
	/// </summary>
	public int accionInyectada = 5;
	/// <summary>
	/// Same for the pickup cutscene, whose target becomes the newly unlocked tile.
	/// </summary>
	public int accionPickupInyectado = 3;

	public AudioClip acceptSound;
	public AudioClip changeSound;
	public AudioClip moveSound;
	public AudioClip fijarSound;
	public AudioClip errorSound;

	/// <summary>
	/// Tray slot paired with the board's top row; rows 1 and 2 pair with the next two slots.
	/// </summary>
	public int firstToColocables = 1;

	/// <summary>
	/// Per square, the index of the tile on it or -1; square 7 holds 5, an anchor marker that no
	/// tile 0-4 matches.
	/// </summary>
	private int[] colocablesEnPlancha = new int[9];
	private int previousPlancha;
	/// <summary>
	/// A board square while the cursor is on the board, a tray slot (0-4) while inColocables, and
	/// -1 while the board is closed.
	/// </summary>
	private int currentPlancha;
	/// <summary>
	/// Tile carried or previewed, -1 for none.
	/// </summary>
	private int selectedColocable = -1;

	/// <summary>
	/// Each tile's starting pose, which also serves as the pose of tray slot i, because tile i
	/// starts in slot i.
	/// </summary>
	private Vector3[] origColocablePos = new Vector3[5];
	private Quaternion[] origColocableRot = new Quaternion[5];
	/// <summary>
	/// Per square, whether it links to the anchor; square 7 is always true.
	/// </summary>
	private bool[] isConnected = new bool[9];

	private PersistentSwitchs Switchs;
	private PersistentData pData;

	private LevelEnemies lvlEnemies;
	private AudioSource audio;

	public InteractArea pickupCutscene;
	private bool inCutscene;

	/// <summary>
	/// Per tray slot, the tile lying there or -1; a carried tile is not listed.
	/// </summary>
	private int[] tableroColocables = new int[5];

	public GameObject gui;
	private bool inColocables;
	private bool pickingColocable;
	private Outline[] colocablesOutline;

	public E_PSwitchs cubeSwitch = E_PSwitchs.PS_NULL;

	public AnimationPlayer cubeAnim;
	
	public GameObject[] pickups1;
	public GameObject[] pickups2;
	public GameObject[] pickups3;
	public GameObject[] pickups4;
	public GameObject[] pickups5;
	
	private void Awake() {
		InitializeValues();
	}
	
	private bool init = false;
	/// <summary>
	/// While skip is set, sounds are muted and map pieces appear without cutscenes; it is set only
	/// while saved placements are replayed.
	/// </summary>
	private bool skip = false;
	public void InitializeValues() {
		if (!init) {
			init = true;
			pData = PersistentData.FindPersistenData();
			lvlEnemies = LevelEnemies.GetLevelEnemies();
			audio = GetComponent<AudioSource>();

			Switchs = pData.Switchs;

			for (int i = 0; i < origColocablePos.Length; ++i) {
				origColocablePos[i] = colocables[i].transform.parent.position;
				origColocableRot[i] = colocables[i].transform.parent.rotation;
			}

			for (int i = 0; i < colocablesEnPlancha.Length; ++i) {
				// Square 7 gets marker 5, so it is never empty and is never taken for a real tile.
				colocablesEnPlancha[i] = (i == 7 ? 5 : -1);
			}

			colocablesOutline = new Outline[colocables.Length];
			for (int i = 0; i < colocables.Length; ++i) {
				colocables[i].material.EnableKeyword("_EMISSION");
				colocablesOutline[i] = colocables[i].GetComponent<Outline>();
			}

			isConnected[7] = true;

			for (int i = 0; i < tableroColocables.Length; ++i) {
				// A tile starts in the tray slot with its own index only if it is unlocked and
				// saved as off the board. For example, tile 2 unlocked with saved value 0 gives
				// slot 2 = 2, while a saved value of 4 gives -1.
				tableroColocables[i] = (switchsColocables[i] == E_PSwitchs.PS_NULL || Switchs.IsActive(switchsColocables[i])) && Switchs.GetValue(positionSave[i]) == 0 ? i : -1;
			}

			skip = true;

			// Replays each saved placement through FijarActual as if the tile had been carried to
			// its square; connected squares show their map piece at once because skip is set.
			for (int i = 0; i < positionSave.Length; ++i) {
				if (Switchs.GetValue(positionSave[i]) > 0) {
					pickingColocable = true;
					selectedColocable = i;
					currentPlancha = Switchs.GetValue(positionSave[i]) - 1;
					FijarActual();

					// FijarActual does not move the placed tile, so it is put onto its square
					// here.
					SetNewPosition(colocables[i].transform, colocablesPositions[currentPlancha].position, colocablesPositions[currentPlancha].rotation);
				}
			}

			// With the cursor cleared, SetPlanchaColocableColor turns every highlight off until
			// OnEnable picks the start square.
			currentPlancha = previousPlancha = -1;
			SetPlanchaColocableColor();

			skip = false;
		}
	}

	/// <summary>
	/// Handles at most one tile per call: the first tile whose object is still inactive and whose
	/// switch is on goes to the first free tray slot.
	/// </summary>
	public void PickupActivate() {
		for (int i = 0; i < switchsColocables.Length; ++i) {
			if (!colocables[i].transform.parent.gameObject.activeSelf && (switchsColocables[i] == E_PSwitchs.PS_NULL || Switchs.IsActive(switchsColocables[i]))) {
				int index = HuecoTableroColocables();
				SetNewPosition(colocables[i].transform, origColocablePos[index], origColocableRot[index]);
				tableroColocables[index] = i;

				// The pickup cutscene plays only while its trigger switch is off, with its
				// injected action aimed at the tile; otherwise the tile is simply shown.
				if (pickupCutscene != null && !Switchs.IsActive(pickupCutscene.triggerSwitch)) {
					pickupCutscene.cutscene.actions[accionPickupInyectado].target = colocables[i].transform.parent.gameObject;
					pickupCutscene.ActivateCutscene();
				} else {
					colocables[i].transform.parent.gameObject.SetActive(true);
				}

				RemoveItems(i);
				break;
			}
		}
	}

	/// <summary>
	/// Tile index 0-4 selects pickups1-5 and disables every entry; any other index does nothing.
	/// </summary>
	private void RemoveItems(int colocable) {
		GameObject[] pickups = null;
		switch(colocable) {
			case 0:
				pickups = pickups1;
				break;
			case 1:
				pickups = pickups2;
				break;
			case 2:
				pickups = pickups3;
				break;
			case 3:
				pickups = pickups4;
				break;
			case 4:
				pickups = pickups5;
				break;
		}
		if (pickups != null) {
			foreach(GameObject pickup in pickups) {
				if (pickup != null) {
					pickup.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Runs on every opening; control of pause and the interact text passes to the board until Exit
	/// gives it back.
	/// </summary>
	private void OnEnable() {
		cameraZone.ForceEnter();
		gui.SetActive(true);

		lvlEnemies.DisablePause();

		TextManager.FindTextManager().HideInteractText(true);

		pickingColocable = false;
		inColocables = false;

		// The cursor starts on centre square 4; currentPlancha is -1 here, so nothing is restored
		// for a previous square.
		OnHover(4);

		OutlineEffect.Instance.updateOutlines = true;
	}

	private void SetNewPosition(Transform colocable, Vector3 newPos, Quaternion newRot) {
		colocable.parent.position = newPos;
		colocable.parent.rotation = newRot;
	}

	/// <summary>
	/// Moves the board cursor and keeps the preview consistent. A tile that the preview bumped off
	/// the square just left goes back onto it and out of the tray list. When a tile is carried, any
	/// occupant of the new square goes to the first free tray slot and the carried tile is shown on
	/// the square. Example: carrying tile 1 onto square 3, which holds tile 0, sends tile 0 to a
	/// free slot; moving on to square 4 puts tile 0 back on square 3.
	/// </summary>
	private void OnHover(int planchaIndex) {
		previousPlancha = currentPlancha;
		currentPlancha = planchaIndex;

		if (previousPlancha > -1) {
			SetColor(previousPlancha, 0);
			if (colocablesEnPlancha[previousPlancha] != -1) {
				SetNewPosition(	colocables[colocablesEnPlancha[previousPlancha]].transform, 
								colocablesPositions[previousPlancha].position, 
								colocablesPositions[previousPlancha].rotation);
				for (int i = 0; i < tableroColocables.Length; ++i) {
					if (tableroColocables[i] == colocablesEnPlancha[previousPlancha]) {
						tableroColocables[i] = -1;
						break;
					}
				}
			}
		}
		SetColor(currentPlancha, 1);

		if (selectedColocable > -1) {
			if (colocablesEnPlancha[planchaIndex] != -1) {
				int index = HuecoTableroColocables();
				SetNewPosition(	colocables[colocablesEnPlancha[planchaIndex]].transform, 
								origColocablePos[index], 
								origColocableRot[index]);
				tableroColocables[index] = colocablesEnPlancha[planchaIndex];
				SetColor(planchaIndex, 1);
			}

			SetNewPosition(	colocables[selectedColocable].transform, 
							colocablesPositions[planchaIndex].position, 
							colocablesPositions[planchaIndex].rotation);
		}

		SetPlanchaColocableColor();
	}

	private void SetColor(int index, int state) {
	}

	/// <summary>
	/// A negative index (empty square) is ignored.
	/// </summary>
	private void SetColocableColor(int index, int state) {
		if (index > -1) {
			colocables[index].material.SetColor("_EmissionColor", colors[state]);
		}
	}

	/// <summary>
	/// Volume is read from game settings on each call, and the pitch stays set on the source for
	/// later clips.
	/// </summary>
	private void PlaySound(AudioClip clip, float pitch) {
		if (skip) {
			return;
		}
		audio.volume = GameConfig.Instance.SfxVolume;
		audio.pitch = pitch;
		audio.PlayOneShot(clip);
	}

	/// <summary>
	/// Returns the first empty tray slot, or -1 when all five hold tiles.
	/// </summary>
	private int HuecoTableroColocables() {
		for (int i = 0; i < tableroColocables.Length; ++i) {
			if (tableroColocables[i] == -1) {
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// A negative argument means the tile in the current slot; the tile found, if any, is moved to
	/// the current slot's pose.
	/// </summary>
	private void HoverColocable(int colocable) {
		if (colocable < 0) {
			colocable = tableroColocables[currentPlancha];
		}
		SetPlanchaColocableColor();

		SetColor(9 + currentPlancha, (pickingColocable ? 2 : 1));

		if (colocable < 0) {
			return;
		}

		SetNewPosition(	colocables[colocable].transform, 
						origColocablePos[currentPlancha], 
						origColocableRot[currentPlancha]);
	}

	private int GetFirstColocableAvailable() {
		for (int i = 0; i < colocables.Length; ++i) {
			if (ColocableAvailable(i)) {
				return i;
			}
		}
		return -1;
	}

	private bool ColocableAvailable(int index) {
		return !ColocableUsed(index) && (switchsColocables[index] == E_PSwitchs.PS_NULL || Switchs.IsActive(switchsColocables[index]));
	}

	/// <summary>
	/// Maps the tray cursor to the left-column square of a board row. With firstToColocables = 1,
	/// slots 0 and 1 give square 0, slot 2 gives 3, and slots 3 and 4 give 6.
	/// </summary>
	private int ColocablesToBase() {
		if (currentPlancha <= firstToColocables) {
			return 0;
		}
		if (currentPlancha == firstToColocables + 1) {
			return 3;
		}
		return 6;
	}

	/// <summary>
	/// Maps a board row to a tray slot: squares 0-2, 3-5 and 6-8 give firstToColocables, +1 and +2,
	/// which is slots 1, 2 and 3 when it is 1.
	/// </summary>
	private int BaseToColocables() {
		if (currentPlancha < 3) {
			return firstToColocables;
		}
		if (currentPlancha < 6) {
			return (firstToColocables + 1);
		}
		return (firstToColocables + 2);
	}

	/// <summary>
	/// Called after the tray cursor has moved from col2 to col1 while a tile is carried. The tile
	/// in col1 slides to col2, the carried tile is shown at col1, and the entries swap, so the
	/// carried tile's empty entry follows the cursor. Example: carrying from slot 1 onto slot 2,
	/// which holds tile 3, leaves slot 1 = 3 and slot 2 = -1.
	/// </summary>
	private void IntercambiaColocables(int col1, int col2) {
		if (tableroColocables[col1] > -1) {
			SetNewPosition(	colocables[tableroColocables[col1]].transform, 
									origColocablePos[col2], 
									origColocableRot[col2]);
		}
		if (selectedColocable > -1) {
			SetNewPosition(	colocables[selectedColocable].transform, 
							origColocablePos[col1], 
							origColocableRot[col1]);
		}

		int tmp = tableroColocables[col1]; 
		tableroColocables[col1] = tableroColocables[col2]; 
		tableroColocables[col2] = tmp;
	}

	private void Update() {
		
		// All input, cancel included, is ignored until CutsceneEnd clears the flag.
		if (inCutscene) {
			return;
		}
		
		if (inColocables) {
			// Tray mode: right returns to the left square of the paired board row, and a previewed
			// tile that is not held is let go.
			if (pData.GetKey("right", PressStyle.DOWN) || pData.GetPadKey("use3", PressStyle.DOWN)) {
				inColocables = false;
				if (!pickingColocable) {
					SetColor(selectedColocable, 0);
					selectedColocable = -1;
				}
				SetColor(9 + currentPlancha, 0);
				PlaySound(moveSound, 1.0f);
				OnHover(ColocablesToBase());
			} else if (pData.GetKey("up", PressStyle.DOWN) || pData.GetPadKey("use2", PressStyle.DOWN)) {
				PreviousColocableTablero();
				PlaySound(moveSound, 1.0f);
			} else if (pData.GetKey("down", PressStyle.DOWN) || pData.GetPadKey("map", PressStyle.DOWN)) {
				NextColocableTablero();
				PlaySound(moveSound, 1.0f);
			}

			// Action lifts the slot's tile into hand, or drops the held tile into the current
			// slot, which is empty because the empty entry travels with the cursor; an empty slot
			// with nothing held only plays the error sound.
			if (pData.GetKey("attack", PressStyle.DOWN) || pData.GetKey("jump", PressStyle.DOWN)) {
				if (selectedColocable != -1 || tableroColocables[currentPlancha] != -1) {
					pickingColocable = !pickingColocable;
					if (pickingColocable) {
						selectedColocable = tableroColocables[currentPlancha];
						tableroColocables[currentPlancha] = -1;
					} else {
						tableroColocables[currentPlancha] = selectedColocable;
						selectedColocable = -1;
					}
					PlaySound(fijarSound, 1.0f);
					SetPlanchaColocableColor();
				} else {
					PlaySound(errorSound, 1.0f);
				}
			}
		} else {
			// Board mode: left is blocked on square 8, right on square 6 and down on square 4, so
			// the cursor never reaches anchor square 7. Left from column 0 (squares 0, 3, 6)
			// enters the tray.
			if ((pData.GetKey("left", PressStyle.DOWN) || pData.GetPadKey("use1", PressStyle.DOWN)) && currentPlancha != 8) {
				if (currentPlancha % 3 != 0) {
					OnHover(currentPlancha - 1);
				} else {
					inColocables = true;
					int newPos = -1;
					// A tile the preview bumped off this square is set back and removed from the
					// tray, and its slot becomes the tray cursor; otherwise the row's paired slot
					// is used.
					if (colocablesEnPlancha[currentPlancha] != -1) {
						SetNewPosition(	colocables[colocablesEnPlancha[currentPlancha]].transform, 
										colocablesPositions[currentPlancha].position, 
										colocablesPositions[currentPlancha].rotation);
						
						for (int i = 0; i < tableroColocables.Length; ++i) {
							if (tableroColocables[i] == colocablesEnPlancha[currentPlancha]) {
								newPos = i;
								tableroColocables[i] = -1;
								break;
							}
						}
					}
					SetColor(currentPlancha, 0);
					currentPlancha = (newPos != -1 ? newPos : BaseToColocables());
					// A carried tile needs an empty slot, so the cursor jumps to the first free
					// one.
					if (selectedColocable > -1 && tableroColocables[currentPlancha] != -1) {
						currentPlancha = HuecoTableroColocables();
					}
					HoverColocable(selectedColocable);
				}
				PlaySound(moveSound, 1.0f);
			} else if ((pData.GetKey("right", PressStyle.DOWN) || pData.GetPadKey("use3", PressStyle.DOWN)) && (currentPlancha + 1) % 3 != 0 && currentPlancha != 6) {
				OnHover(currentPlancha + 1);
				PlaySound(moveSound, 1.0f);
			} else if ((pData.GetKey("up", PressStyle.DOWN) || pData.GetPadKey("use2", PressStyle.DOWN)) && currentPlancha > 2) {
				OnHover(currentPlancha - 3);
				PlaySound(moveSound, 1.0f);
			} else if ((pData.GetKey("down", PressStyle.DOWN) || pData.GetPadKey("map", PressStyle.DOWN)) && currentPlancha < 6 && currentPlancha != 4) {
				OnHover(currentPlancha + 3);
				PlaySound(moveSound, 1.0f);
			}
			
			if (pData.GetKey("attack", PressStyle.DOWN) || pData.GetKey("jump", PressStyle.DOWN)) {
				FijarActual();
			}

		}

		// Cancel first returns a held tile to the tray, and only closes the board when nothing is
		// held.
		if (Input.GetKeyDown(KeyCode.Escape) || InputManager.PadStartPressed() || InputManager.CancelPadPressed()) {
			if (selectedColocable != -1) {
				RemoveCurrentColocable();
			} else {
				Exit();
			}
		}
	}

	/// <summary>
	/// Position 0-8 selects mapsAtSquare1-9, indexed by tile; any other position gives null.
	/// </summary>
	private GameObject GetMapAtSquare(int position, int colocable) {
		switch (position) {
			case 0:
				return mapsAtSquare1[colocable];
			case 1:
				return mapsAtSquare2[colocable];
			case 2:
				return mapsAtSquare3[colocable];
			case 3:
				return mapsAtSquare4[colocable];
			case 4:
				return mapsAtSquare5[colocable];
			case 5:
				return mapsAtSquare6[colocable];
			case 6:
				return mapsAtSquare7[colocable];
			case 7:
				return mapsAtSquare8[colocable];
			case 8:
				return mapsAtSquare9[colocable];
			default:
				return null;
		}
	}

	/// <summary>
	/// While restoring, the piece is only shown; otherwise the square's cutscene gets the piece as
	/// its injected target and plays.
	/// </summary>
	private void PlayCutscene(int position, int colocable) {
		if (skip) {
			GetMapAtSquare(position, colocable).SetActive(true);
		} else {
			camPoints[position].cutscene.actions[accionInyectada].target = GetMapAtSquare(position, colocable);
			camPoints[position].ActivateCutscene();
		}
	}

	/// <summary>
	/// Action on a board square. If the square is empty or a tile is held, the held tile is placed;
	/// with nothing to place, the error sound plays and the method returns false. If the square is
	/// occupied and the hand is empty, the occupant is lifted into hand. In every other case it
	/// returns true.
	/// </summary>
	private bool FijarActual() {
		if (colocablesEnPlancha[currentPlancha] == -1 || selectedColocable > -1) {
			// Any occupant here was already bumped to the tray by OnHover, so only its map piece
			// needs hiding.
			if (colocablesEnPlancha[currentPlancha] > -1) {
				if (GetMapAtSquare(currentPlancha, colocablesEnPlancha[currentPlancha]) != null && GetMapAtSquare(currentPlancha, colocablesEnPlancha[currentPlancha]).activeSelf) {
					GetMapAtSquare(currentPlancha, colocablesEnPlancha[currentPlancha]).SetActive(false);
				}
			}

			colocablesEnPlancha[currentPlancha] = selectedColocable;
			SetPlanchaColocableColor();

			if (selectedColocable != -1) {
				SetColor(currentPlancha, 2);
				PlaySound(fijarSound, 1.0f);
			} else {
				PlaySound(errorSound, 1.0f);
				return false;
			}
			// The flood fill has to run before the square is tested, since the new tile may link
			// it; squares beyond it that become linked are revealed inside ReevaluateConections.
			ReevaluateConections();

			// ReevaluateConections skips the cursor square, so its piece is revealed here through
			// the cutscene.
			if (isConnected[currentPlancha]) {
				PlayCutscene(currentPlancha, selectedColocable);
			}

			pickingColocable = false;
			selectedColocable = -1;
			SetPlanchaColocableColor();
		} else {
			selectedColocable = colocablesEnPlancha[currentPlancha];

			if (GetMapAtSquare(currentPlancha, selectedColocable) != null && GetMapAtSquare(currentPlancha, selectedColocable).activeSelf) {
				GetMapAtSquare(currentPlancha, selectedColocable).SetActive(false);
				PlaySound(acceptSound, 2.0f);
			} else if (selectedColocable > -1) {
				PlaySound(fijarSound, 1.0f);
			} else {
				PlaySound(errorSound, 1.0f);
			}

			// The lifted tile is parked at its start pose and then, being the held tile, set back
			// on the square, so it stays in view while carried.
			SetNewPosition(	colocables[colocablesEnPlancha[currentPlancha]].transform, 
							origColocablePos[colocablesEnPlancha[currentPlancha]], 
							origColocableRot[colocablesEnPlancha[currentPlancha]]);
			if (selectedColocable > -1) {
				SetNewPosition(	colocables[selectedColocable].transform, 
								colocablesPositions[currentPlancha].position, 
								colocablesPositions[currentPlancha].rotation);
			}

			colocablesEnPlancha[currentPlancha] = -1;

			SetColor(currentPlancha, 1);
			// Only a linked square can cut others off from the anchor, so only then does the
			// recheck run and hide the pieces of squares that lost their link.
			if (isConnected[currentPlancha]) {
				ReevaluateConections();
			}

			pickingColocable = true;
			SetPlanchaColocableColor();
		}

		return true;
	}

	/// <summary>
	/// True when the tile sits on any board square; a negative index never counts.
	/// </summary>
	private bool ColocableUsed(int index) {
		if (index < 0) {
			return false;
		}
		foreach(int id in colocablesEnPlancha) {
			if (id == index) {
				return true;
			}
		}
		return false;
	}

	private bool NextColocable() {
		if (selectedColocable > -1) {
			SetNewPosition(colocables[selectedColocable].transform, origColocablePos[selectedColocable], origColocableRot[selectedColocable]);
		}
		int tmp = selectedColocable;
		bool exit = false;
		while (!exit) {
			selectedColocable++;
			if (selectedColocable == 5) {
				selectedColocable = GetFirstColocableAvailable();
				exit = true;
			} else if(switchsColocables[selectedColocable] == E_PSwitchs.PS_NULL || Switchs.IsActive(switchsColocables[selectedColocable])) {
				if (!ColocableUsed(selectedColocable)) {
					exit = true;
				}
			}
		}

		if (!inColocables) {
			if (selectedColocable > -1) {
				SetNewPosition(colocables[selectedColocable].transform, colocablesPositions[currentPlancha].position, colocablesPositions[currentPlancha].rotation);
			}
			
			if (colocablesEnPlancha[currentPlancha] != -1) {
				if (selectedColocable > -1) {
					SetColor(currentPlancha, 1);
					SetNewPosition(colocables[colocablesEnPlancha[currentPlancha]].transform, origColocablePos[colocablesEnPlancha[currentPlancha]], origColocableRot[colocablesEnPlancha[currentPlancha]]);
				} else {
					SetColor(currentPlancha, 2);
					SetNewPosition(colocables[colocablesEnPlancha[currentPlancha]].transform, colocablesPositions[currentPlancha].position, colocablesPositions[currentPlancha].rotation);
				}
			}
		}
		return tmp != selectedColocable;
	}

	/// <summary>
	/// Moves the tray cursor down with wrap from 4 to 0; a carried tile moves along through
	/// IntercambiaColocables.
	/// </summary>
	private void NextColocableTablero() {
		previousPlancha = currentPlancha;
		currentPlancha++;
		if (currentPlancha == 5) {
			currentPlancha = 0;
		}
		if (pickingColocable) {
			IntercambiaColocables(currentPlancha, previousPlancha);
		}
		SetColor(9 + previousPlancha, 0);
		SetColor(9 + currentPlancha, 1);
		SetPlanchaColocableColor();
	}

	/// <summary>
	/// Moves the tray cursor up with wrap from 0 to 4.
	/// </summary>
	private void PreviousColocableTablero() {
		previousPlancha = currentPlancha;
		currentPlancha--;
		if (currentPlancha < 0) {
			currentPlancha = 4;
		}
		if (pickingColocable) {
			IntercambiaColocables(currentPlancha, previousPlancha);
		}
		SetColor(9 + previousPlancha, 0);
		SetColor(9 + currentPlancha, 1);
		SetPlanchaColocableColor();
	}

	private bool PreviousColocable() {
		if (selectedColocable > -1) {
			SetNewPosition(colocables[selectedColocable].transform, origColocablePos[selectedColocable], origColocableRot[selectedColocable]);
		}
		int tmp = selectedColocable;
		bool exit = false;
		while (!exit) {
			selectedColocable--;
			if (selectedColocable < 0) {
				selectedColocable = 4;
				while (ColocableUsed(selectedColocable)) {
					selectedColocable--;
				}
				exit = true;
			} else if (selectedColocable == -1 || ((switchsColocables[selectedColocable] == E_PSwitchs.PS_NULL || Switchs.IsActive(switchsColocables[selectedColocable])) && !ColocableUsed(selectedColocable))) {
				exit = true;
			}
		}

		if (!inColocables) {
			if (selectedColocable > -1) {
				SetNewPosition(colocables[selectedColocable].transform, colocablesPositions[currentPlancha].position, colocablesPositions[currentPlancha].rotation);
			}
			
			if (colocablesEnPlancha[currentPlancha] != -1) {
				if (selectedColocable > -1) {
					SetColor(currentPlancha, 1);
					SetNewPosition(colocables[colocablesEnPlancha[currentPlancha]].transform, origColocablePos[colocablesEnPlancha[currentPlancha]], origColocableRot[colocablesEnPlancha[currentPlancha]]);
				} else {
					SetColor(currentPlancha, 2);
					SetNewPosition(colocables[colocablesEnPlancha[currentPlancha]].transform, colocablesPositions[currentPlancha].position, colocablesPositions[currentPlancha].rotation);
				}
			}
		}
		return tmp != selectedColocable;
	}

	/// <summary>
	/// Puts the held tile in the first free tray slot and empties the hand; on the board, a tile
	/// bumped from the current square by the preview goes back onto it.
	/// </summary>
	private void RemoveCurrentColocable() {
		if (selectedColocable != -1) {
			int col = HuecoTableroColocables();
			tableroColocables[col] = selectedColocable;
			SetNewPosition(	colocables[selectedColocable].transform, 
							origColocablePos[col], 
							origColocableRot[col]);
			if (!inColocables && colocablesEnPlancha[currentPlancha] != -1) {
				SetNewPosition(	colocables[colocablesEnPlancha[currentPlancha]].transform, 
								colocablesPositions[currentPlancha].position, 
								colocablesPositions[currentPlancha].rotation);

				for (int i = 0; i < tableroColocables.Length; ++i) {
					if (tableroColocables[i] == colocablesEnPlancha[currentPlancha]) {
						tableroColocables[i] = -1;
						break;
					}
				}
			}
			selectedColocable = -1;
			pickingColocable = false;

			SetPlanchaColocableColor();
		}
	}

	private void Exit() {
		// With cursor -1, every outline is removed and any raised plate is lowered.
		currentPlancha = previousPlancha = -1;
		SetPlanchaColocableColor();

		lvlEnemies.ShowBars(true, false);
		lvlEnemies.ShowMinimap(true);
		lvlEnemies.RestoreControl();
		lvlEnemies.EnablePause();
		lvlEnemies.ReanimeEnemies();

		TextManager.FindTextManager().HideInteractText(false);

		// Each tile's map piece is shown only on the square the tile now sits on, and only while
		// that square links to the anchor; a tile off the board saves 0.
		for (int i = 0; i < 5; ++i) {
			SetMapState(i, GetMapSquare(i) > -1 && isConnected[GetMapSquare(i)] ? GetMapSquare(i) : -1);
			if (GetMapSquare(i) == -1) {
				Switchs.SetValue(positionSave[i], 0);
			}
		}

		// Saves square + 1 for each placed tile; the anchor square is skipped because marker 5 is
		// not a tile.
		for (int i = 0; i < colocablesEnPlancha.Length; ++i) {
			if (i != 7 && colocablesEnPlancha[i] != -1) {
				Switchs.SetValue(positionSave[colocablesEnPlancha[i]], (i + 1));
			}
		}

		cameraZone.ForceExit();

		gui.SetActive(false);

		OutlineEffect.Instance.updateOutlines = false;

		// Deactivating stops Update, and OnEnable runs again on the next opening.
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Returns the square holding the given tile, or -1.
	/// </summary>
	private int GetMapSquare(int map) {
		for (int i = 0; i < colocablesEnPlancha.Length; ++i) {
			if (colocablesEnPlancha[i] == map) {
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// For tile map, each square's piece is active only when activeAt is that square, so -1 hides
	/// them all; the anchor square's array is not touched.
	/// </summary>
	private void SetMapState(int map, int activeAt) {
		if (mapsAtSquare1.Length > map && mapsAtSquare1[map] != null) {
			mapsAtSquare1[map].SetActive(activeAt == 0);
		}
		if (mapsAtSquare2.Length > map && mapsAtSquare2[map] != null) {
			mapsAtSquare2[map].SetActive(activeAt == 1);
		}
		if (mapsAtSquare3.Length > map && mapsAtSquare3[map] != null) {
			mapsAtSquare3[map].SetActive(activeAt == 2);
		}
		if (mapsAtSquare4.Length > map && mapsAtSquare4[map] != null) {
			mapsAtSquare4[map].SetActive(activeAt == 3);
		}
		if (mapsAtSquare5.Length > map && mapsAtSquare5[map] != null) {
			mapsAtSquare5[map].SetActive(activeAt == 4);
		}
		if (mapsAtSquare6.Length > map && mapsAtSquare6[map] != null) {
			mapsAtSquare6[map].SetActive(activeAt == 5);
		}
		if (mapsAtSquare7.Length > map && mapsAtSquare7[map] != null) {
			mapsAtSquare7[map].SetActive(activeAt == 6);
		}
		if (mapsAtSquare9.Length > map && mapsAtSquare9[map] != null) {
			mapsAtSquare9[map].SetActive(activeAt == 8);
		}

	}

	/// <summary>
	/// True when the tile on position links in any direction to a neighbour already marked as
	/// linked; indices outside conections, such as -1 for empty or 5 for the anchor, never link.
	/// </summary>
	private bool IsConnected(int colocableIndex, int position) {
		if (colocableIndex < 0 || colocableIndex >= conections.Length) {
			return false;
		}
		if (IsWestConnected(position, conections[colocableIndex])) {
			return true;
		}
		if (IsEastConnected(position, conections[colocableIndex])) {
			return true;
		}
		if (IsNorthConnected(position, conections[colocableIndex])) {
			return true;
		}
		if (IsSouthConnected(position, conections[colocableIndex])) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Recomputes links from scratch: every square but 7 is cleared, then the loop repeatedly finds
	/// the first unlinked square that links to a linked neighbour, marks it and rescans until a
	/// pass finds none. Example: a tile on 4 whose south table allows 5, then a tile on 1 whose
	/// south table allows 4's tile; the first pass marks 4, the second marks 1, and the third finds
	/// nothing.
	/// </summary>
	private void ReevaluateConections() {
		bool[] prevConn = new bool[isConnected.Length];
		for (int i = 0; i < isConnected.Length; ++i) {
			prevConn[i] = isConnected[i];
			isConnected[i] = i == 7;
		}

		bool exit = false;
		do {
			exit = false;
			for (int i = 0; i < colocablesEnPlancha.Length; ++i) {
				if (!isConnected[i] && IsConnected(colocablesEnPlancha[i], i)) {
					exit = true;
					isConnected[i] = true;
					break;
				}
			}
		} while (exit);

		HighlightPath();

		// Map pieces change only on squares whose link state changed, skipping the cursor square,
		// which the caller handles.
		for (int i = 0; i < prevConn.Length; ++i) {
			if (i != currentPlancha && isConnected[i] != prevConn[i]) {
				GameObject g = GetMapAtSquare(i, colocablesEnPlancha[i]);
				if (g != null) {
					g.SetActive(isConnected[i]);
				}
			}
		}
	}

	/// <summary>
	/// Resets every tile to colors[0], then gives tiles on linked squares colors[3].
	/// </summary>
	public void HighlightPath() {
		for (int i = 0; i < colocables.Length; ++i) {
			SetColocableColor(i, 0);
		}
		for (int i = 0; i < isConnected.Length; ++i) {
			SetColocableColor(colocablesEnPlancha[i] < colocables.Length ? colocablesEnPlancha[i] : -1, isConnected[i] ? 3 : 0);
		}
	}

	/// <summary>
	/// Out-of-range indices, including -1 for an empty neighbour, never link.
	/// </summary>
	private bool CanConnect(bool[] list, int index) {
		if (index < 0 || index >= list.Length) {
			return false;
		}
		return list[index];
	}

	/// <summary>
	/// When the neighbour is the cursor square and a tile is held, the held tile is used, since
	/// that is what is shown there; column-0 squares have no west neighbour.
	/// </summary>
	private bool IsWestConnected(int currPos, ColocableConections availableConnections) {
		if (currPos % 3 == 0) {
			return false;
		}
		return (isConnected[currPos - 1] && CanConnect(availableConnections.west, (currPos - 1 == currentPlancha && selectedColocable > -1 ? selectedColocable : colocablesEnPlancha[currPos - 1])));
	}

	private bool IsEastConnected(int currPos, ColocableConections availableConnections) {
		if ((currPos + 1) % 3 == 0) {
			return false;
		}
		return (isConnected[currPos + 1] && CanConnect(availableConnections.east, (currPos + 1 == currentPlancha && selectedColocable > -1 ? selectedColocable : colocablesEnPlancha[currPos + 1])));
	}

	/// <summary>
	/// Squares 0-2 have no north neighbour, and squares 6-8 have no south neighbour.
	/// </summary>
	private bool IsNorthConnected(int currPos, ColocableConections availableConnections) {
		if (currPos < 3) {
			return false;
		}
		return (isConnected[currPos - 3] && CanConnect(availableConnections.north, (currPos - 3 == currentPlancha && selectedColocable > -1 ? selectedColocable : colocablesEnPlancha[currPos - 3])));
	}
	
	private bool IsSouthConnected(int currPos, ColocableConections availableConnections) {
		if (currPos > 5) {
			return false;
		}
		return (isConnected[currPos + 3] && CanConnect(availableConnections.south, (currPos + 3 == currentPlancha && selectedColocable > -1 ? selectedColocable : colocablesEnPlancha[currPos + 3])));
	}

	/// <summary>
	/// First lights the outlines of a tile and its paired tray plate: the held tile gets colour 2
	/// while held, otherwise 1, and with nothing held the tile under the cursor (tray slot or board
	/// square) gets 1. Unlit outlines are hidden through eraseRenderer. Board and tray plates light
	/// only when no tile outline is lit, and at most one plate lights.
	/// </summary>
	private void SetPlanchaColocableColor() {
		bool hasColor = false;
		for (int i = 0; i < planchaColocables.Length; ++i) {
			if (inColocables) {
				planchaColocables[i].color = colocablesOutline[i].color = (selectedColocable == i || (selectedColocable == -1 && currentPlancha > -1 && tableroColocables[currentPlancha] == i) ? (pickingColocable ? 2 : 1) : 0);
				if (colocablesOutline[i].color != 0) {
					hasColor = true;

					planchaColocables[i].eraseRenderer = colocablesOutline[i].eraseRenderer = false;
				} else {
					planchaColocables[i].eraseRenderer = colocablesOutline[i].eraseRenderer = true;
				}
			} else {
				planchaColocables[i].color = colocablesOutline[i].color = (selectedColocable == i ? (pickingColocable ? 2 : 1) : (selectedColocable == -1 && currentPlancha > -1 && colocablesEnPlancha[currentPlancha] == i ? 1 : 0));
				if (colocablesOutline[i].color != 0) {
					hasColor = true;

					planchaColocables[i].eraseRenderer = colocablesOutline[i].eraseRenderer = false;
				} else {
					planchaColocables[i].eraseRenderer = colocablesOutline[i].eraseRenderer = true;
				}
			}
		}

		for (int i = 0; i < planchas.Length; ++i) {
			// A plate below 9 lights for the board cursor, and plate 9 + slot lights for the tray
			// cursor.
			planchas[i].color = (!hasColor && ((i < 9 && !inColocables && currentPlancha == i) || (i > 8 && inColocables && currentPlancha + 9 == i)) ? 1 : 0);
			if (planchas[i].color != 0) {
				hasColor = true;
				// eraseRenderer doubles as the raised flag, so the 0.07-unit lift along the
				// plate's up is applied once on lighting and undone once on unlighting.
				if (planchas[i].eraseRenderer) {
					planchas[i].eraseRenderer = false;
					planchas[i].transform.position += planchas[i].transform.up * 0.07f;
				}
			} else {
				if (!planchas[i].eraseRenderer) {
					planchas[i].eraseRenderer = true;
					planchas[i].transform.position -= planchas[i].transform.up * 0.07f;
				}
			}
		}
	}

	/// <summary>
	/// Hooks around a cutscene: input is blocked, the visibility object is turned on and the board
	/// GUI is hidden; CutsceneEnd reverses all three.
	/// </summary>
	public void CutsceneStart() {
		inCutscene = true;
		if (visibilityManager != null) {
			visibilityManager.SetActive(true);
		}
		gui.SetActive(false);
	}

	public void CutsceneEnd() {
		inCutscene = false;
		if (visibilityManager != null) {
			visibilityManager.SetActive(false);
		}
		gui.SetActive(true);
	}

	private void ActivateZoneSound() {
		PlaySound(acceptSound, 2.0f);
	}

	public void ActiveCubeAnim() {
		if (cubeAnim != null) {
			cubeAnim.PlayAnim();
		}
	}

	/// <summary>
	/// The cube animation plays only while cubeSwitch is active.
	/// </summary>
	public void CheckCubeAnim() {
		if (Switchs.IsActive(cubeSwitch)) {
			ActiveCubeAnim();
		}
	}
}
