/*
 * Moves a character by the horizontal root motion of an animation played on a separate cloned
 * object. Start clones RootMotionGObj and finds its pivot and Animation. ExecuteRootAnimation
 * places the clone on the character, plays the clip and, one frame later, enables per-frame
 * updates. Each enabled Update turns the pivot's x change into a CharacterController move with a
 * downward gravity step, unless excluder zones registered through EnterExcluder block that
 * direction. Updates switch themselves off when the clip stops.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Qualero/RootMotion2")]
public class RootMotion : MonoBehaviour
{
	/// <summary>
	/// Объект, содержащий root анимации.
	/// </summary>
	public GameObject RootMotionGObj;
	
	/// <summary>
	/// Кость на которую опираемся при рассчете контр движении. Корень анимации обычно Kicking (не defaultpose)
	/// </summary>
	protected Transform RootMotionRefPivot;
	
	/// <summary>
	/// Текущая ориентир кость (рут анимации со скелета)
	/// </summary>
	protected Transform CurrentRefPivot;
	
	/// <summary>
	/// Анимация, взятая с некого объекта, использующего root-анимации
	/// </summary>
	protected Animation RootMotionAnimation;
	
	/// <summary>
	/// Ссылка на CharacterController
	/// </summary>
	protected CharacterController characterController;
	
	/// <summary>
	/// Старое значения координаты корневой кости.
	/// </summary>
	protected float fOldX;
	
	/// <summary>
	/// The old Y.
	/// </summary>
	protected float fOldY;
	
	/// <summary>
	/// Индикатор работающей анимации.
	/// </summary>
	protected bool bEnabled;
	
	/// <summary>
	/// Осуществлять ли движение по оси x?
	/// </summary>
	public bool bXEnabled;
	
	/// <summary>
	/// Осуществлять ли движение по оси y?
	/// </summary>
	public bool bYEnabled;
	
	/// <summary>
	/// Должна ли работать анимация на оси z?
	/// </summary>
	public bool bZEnabled;
	
	/// <summary>
	/// Останавливать ли анимацию при заходе в excluder?
	/// </summary>
	public bool bAffectExcluders = true;
	
	/// <summary>
	/// The type of the stop.
	/// </summary>
	protected RootMotionStopType eStopType = RootMotionStopType.NONE;

	/// <summary>
	/// Scales the pivot's x change before it is applied.
	/// </summary>
	public float xFactor = 1.0f;
	
	/// <summary>
	/// When true, the x delta is still computed and exposed through GetContribution, but the
	/// controller is not moved.
	/// </summary>
	public bool Contribution;
	
	//for static root animations
	public bool isStatic;
	protected Quaternion staticRotation;
	
	/// <summary>
	/// Last frame's scaled x delta; its sign decides LEFT and RIGHT blocking.
	/// </summary>
	protected float xContrib = 0.0f;
		
	public bool IsEnabled
	{
		get
		{
			return bEnabled;
		}
		
		// Setting false also stops the clip, so disabling always halts the clone's animation.
		set
		{
			bEnabled = value;
			if (!value &&
				RootMotionAnimation!=null)
				RootMotionAnimation.Stop();
		}
	}
	// Use this for initialization
	public void Start () 
	{
		// _specialInit must run first: it clones the object and finds the Animation before
		// _mainInit switches playback off.
		_specialInit();
		_mainInit();
	
		
	}
	
	/// <summary>
	/// Типовой старт
	/// </summary>
	protected void _mainInit()
	{
		characterController = gameObject.GetComponent(typeof(CharacterController)) as CharacterController;
		
		IsEnabled=false;
	}
	

	
	/// <summary>
	/// Выполнение стартовых действий, специфичный для наследников
	/// </summary>
	protected virtual void _specialInit()
	{
		// Replaces the prefab reference with a scene clone, so the clip plays on the copy, not on
		// the character.
		RootMotionGObj = GameObject.Instantiate(RootMotionGObj) as GameObject;
		RootMotionRefPivot = RootMotionGObj.transform.Find("RootMotion_node");
		if (RootMotionRefPivot == null) RootMotionRefPivot = RootMotionGObj.transform.Find("Bip01 Master");
		
		
		if (RootMotionRefPivot==null)
			Debug.LogError("Error al localizar base root motion en objeto externo.");
		
		
		CurrentRefPivot = transform.Find("Bip01/Bip01 Pelvis");
		
		// The Animation is taken from the pivot when it has one, otherwise from the clone's root.
		if (RootMotionRefPivot==null || RootMotionRefPivot.GetComponent<Animation>()==null)
		{
			RootMotionAnimation = RootMotionGObj.GetComponent<Animation>();
			
		}
		else
		{
			RootMotionAnimation = RootMotionRefPivot.GetComponent<Animation>();
		}
	}
	
	/// <summary>
	/// Gets the contribution.
	/// </summary>
	/// <returns>
	/// The contribution.
	/// </returns>
	public float GetContribution()
	{
		// Zero whenever playback is off, so callers never read a stale delta.
		return (IsEnabled) ? xContrib : 0.0f;
	}
	
	/// <summary>
	/// Обновление
	/// </summary>
	public void Update ()
	{
	
		if (IsEnabled)
		{
			_update();
		}
	}
	
	/// <summary>
	/// Апдейт, специфичный для наследников
	/// </summary>
	public virtual void _update()
	{
		if (RootMotionRefPivot==null)
		{
			return;
		}
			
		// local changes.
		float fCurrX = RootMotionRefPivot.position.x;
		// Per frame, x is the pivot's x change times xFactor, y is a fixed fall of 9.8*deltaTime
		// (about 0.16 at 60 fps), and z is zero.
		Vector3 v3Move = new Vector3((fCurrX-fOldX)*xFactor,
		                             -(Time.deltaTime * 9.8f),
		                             0);
		fOldX = RootMotionRefPivot.position.x;	
		xContrib = v3Move.x;
		
		//если в excluder
		if (CheckExcluder())
		{
			// A blocked frame returns before the isPlaying check, so IsEnabled stays true while
			// the block lasts.
			return;
		}
		
		if (!Contribution)
		{
			if (characterController)
			{
				characterController.Move(v3Move);
			}
			else
			{
				float fCurrY = RootMotionRefPivot.position.y;
				v3Move.y = -fOldY+fCurrY;
				fOldY = fCurrY;	
			}
		}
		
		// Switches updates off once the clip ends.
		IsEnabled = RootMotionAnimation.isPlaying;
	}
	
	/// <summary>
	/// Проверка того, нужно ли остановить rootAnimation
	/// </summary>
	/// <returns>
	/// Необходимо ли остановить root анимацию
	/// </returns>
	public bool CheckExcluder()
	{
		// With LEFT set, a positive x delta is blocked; with RIGHT, a negative one; BOTH blocks
		// every frame.
		if (!bAffectExcluders) 
			return false;
		
		if (eStopType == RootMotionStopType.LEFT)
		{
			return xContrib > 0.0f;
		}
		else if (eStopType == RootMotionStopType.RIGHT)
		{
			return xContrib < 0.0f;
		}
		else if (eStopType == RootMotionStopType.BOTH)
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Наступление триггерной зоны
	/// </summary>
	/// <param name="eType">
	/// Тип стопа
	/// </param>
	public void EnterExcluder(RootMotionStopType eType)
	{
		// The enum values are 0, 1, 2 and 3, so entering a LEFT and a RIGHT zone gives BOTH, and
		// leaving one clears just its bit.
		eStopType |= eType;
	}
	
	/// <summary>
	/// Выход из триггерной зоны
	/// </summary>
	/// <param name="eType">
	/// The type of stop
	/// </param>
	public void ExitExcluder(RootMotionStopType eType)
	{
		eStopType &= ~eType;
	}
	
	/// <summary>
	/// Выполнение анимации
	/// </summary>
	/// <param name="sAnimName">
	/// Имя анимации
	/// </param>
	public void ExecuteRootAnimation(string sAnimName, float speed)
	{
		xContrib=0.0f;
		// Stops any pending start so only the latest request enables playback.
		StopAllCoroutines();
		StartCoroutine(_ExecuteRootAnimation(sAnimName, speed));
	}
	
	/// <summary>
	/// Actual executing
	/// </summary>
	/// <param name="sAnimName">
	/// Anim name.
	/// </param>
	public virtual IEnumerator _ExecuteRootAnimation(string sAnimName, float speed)
	{
		IsEnabled = false;
		if(RootMotionGObj == null || RootMotionRefPivot == null) yield break;
		// The clone is placed, turned and scaled like the character so the pivot's motion matches
		// its frame; isStatic uses staticRotation for the turn instead.
		RootMotionGObj.transform.position = transform.position;
		RootMotionGObj.transform.rotation = !isStatic ? transform.rotation : staticRotation;
		RootMotionGObj.transform.localScale = transform.localScale;
		AnimationState animState = RootMotionAnimation[sAnimName];
		if(animState == null)
		{
			Debug.LogError("Animacion de rootMotion "+sAnimName+" no encontrada en "+RootMotionGObj.name);
			yield break;
		}
		animState.wrapMode = WrapMode.Once;
		animState.speed = speed;
		RootMotionAnimation.Play(sAnimName);
		// Waits a frame so the old positions are sampled after the clip starts, making the first
		// delta come from the played pose.
		yield return 0;
		fOldX = RootMotionRefPivot.position.x;	
		fOldY = RootMotionRefPivot.position.y;	
		IsEnabled = true;
		
	}

	/// <summary>
	/// Excluder type
	/// </summary>
	public enum RootMotionStopType
	{
		NONE,
		LEFT,
		RIGHT,
		BOTH
	}
}
