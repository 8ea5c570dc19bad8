/*
 * Builds a dialogue menu each time it is enabled. It keeps only the cutscene answers whose switch
 * requisites and talk conditions hold, writes their translated question texts into the first
 * labels and hides the rest. Picking option i plays that available cutscene through textLauncher.
 * During the cutscene it hides the objects in apagarDuranteTexto and disables the cameras in
 * camarasDuranteTexto, until the cutscene reports back with TextFinished. lastQuestion remembers
 * the chosen index, so the same button is selected when the menu opens again.
 */
using UnityEngine;
using System.Collections.Generic;

public class TalkManager : MonoBehaviour
{	
	public UILabel[] questionLabels;
	public InteractArea textLauncher;
	public string[] questionTextIds;
	public UIButtonKeys[] questionKeys;
	
	public CutscenePlayer[] cutsceneAnswers;
	/// <summary>
	/// Rebuilt in OnEnable; its indexes follow the visible options, not cutsceneAnswers.
	/// </summary>
	private List<CutscenePlayer> availableCuts;

	public GameObject[] apagarDuranteTexto;
	public Camera[] camarasDuranteTexto;

	private PersistentData pData;
	private TextManager txtMgr;
	int lastQuestion = 0;
	
	void Awake()
	{			 
		pData = PersistentData.FindPersistenData();
		txtMgr = TextManager.FindTextManager();
		
		availableCuts = new List<CutscenePlayer>();
	}
	
	/// <summary>
	/// Entry points for button messages; each index refers to availableCuts, the filtered list, not
	/// to cutsceneAnswers.
	/// </summary>
	void SelectQuestion0() { SelectQuestion(0); }
	void SelectQuestion1() { SelectQuestion(1); }
	void SelectQuestion2() { SelectQuestion(2); }
	void SelectQuestion3() { SelectQuestion(3); }
	void SelectQuestion4() { SelectQuestion(4); }
	void SelectQuestion5() { SelectQuestion(5); }
	
	void SelectQuestion(int i)
	{	
		lastQuestion = i;
		
		// Makes the cutscene send TextFinished back to this object when it ends, which undoes
		// InText.
		availableCuts[ i ].msgOnFinish = "TextFinished";
		availableCuts[ i ].finishMsgTarget = gameObject;
		textLauncher.cutscene = availableCuts[ i ];
		
		InText( true );
		
		textLauncher.ActivateCutscene();
	}
	
	void DefaultSelection()
	{
		lastQuestion = 0;
	}
	
	void TextFinished()
	{
		InText( false );
	}
	
	void InText( bool newState )
	{
		// Inverted on purpose: true hides these objects and disables the cameras, and false shows
		// and enables them again.
		foreach( GameObject go in apagarDuranteTexto )			
			go.SetActive( !newState );
		foreach( Camera cam in camarasDuranteTexto )
			cam.enabled = !newState;
	}
	
	void OnEnable()
	{
		availableCuts.Clear();
		
		foreach( CutscenePlayer cut in cutsceneAnswers )
		{
			if( cut != null )
			{
				// An answer with no switchRequisitesNTrigger is always a candidate; one that has
				// it must pass AllReqsMet.
				bool activeBySwitch = 
					(cut.switchRequisitesNTrigger != null && cut.switchRequisitesNTrigger.AllReqsMet() ) ||
						cut.switchRequisitesNTrigger == null;
				
				if( activeBySwitch )
				{
					if( MeetsRequeriments( cut.optionCondition, cut.conditionsNeeded, cut.condNeededValueMustBe ) )
						availableCuts.Add( cut ); 
				}
			}
		}
		
		for( int i = 0; i < questionLabels.Length; ++i )
		{
			if( i < availableCuts.Count )
			{				
				// Maps the visible option back to its cutsceneAnswers position, because
				// questionTextIds lines up with cutsceneAnswers. Example: if answer 0 fails its
				// conditions, label 0 shows questionTextIds[1]. Unused slots hide the label's
				// parent, the whole button.
				int index = FindIndex( availableCuts[ i ] );
				questionLabels[ i ].text = Translate( questionTextIds[ index ] );
				questionLabels[ i ].transform.parent.gameObject.SetActive( true );
			}
			else questionLabels[ i ].transform.parent.gameObject.SetActive( false );
		}
		
		foreach( UIButtonKeys key in questionKeys )
			key.startsSelected = false;

		// lastQuestion is an index into the filtered list from the last opening, so the same slot
		// is selected even if the options changed.
		questionKeys[ lastQuestion ].startsSelected = true;
		questionKeys[ lastQuestion ].SelectNow();
	}
	
	string Translate( string textId )
	{
		return TextManager.Translate( textId );
	}
	
	int FindIndex( CutscenePlayer cut )
	{
		for( int i = 0; i < cutsceneAnswers.Length; ++i )
		{
			if( cutsceneAnswers[ i ] == cut )
				return i;
		}	
		return -1;
	}
	
	bool MeetsRequeriments( TalkCondition[] conditions, int conditionsNeeded, SwitchValue operatorType )
	{
		// No conditions means the option is always shown.
		if( conditions == null || conditions.Length == 0 )
			return true;
				
		// Counts the passing conditions, then compares that count to conditionsNeeded. Example:
		// three conditions, two passing, and conditionsNeeded 2 with GreaterOrEqual show the
		// option.
		int meetsRequeriments = 0;
		
		foreach( TalkCondition cond in conditions )
		{
			if( MeetsRequeriments( cond ) )
				meetsRequeriments++;
		}
		
		switch( operatorType )
		{
		// Equal and any unlisted comparison need the count to equal conditionsNeeded exactly.
		default:
			return meetsRequeriments == conditionsNeeded;
		case SwitchValue.Different:
			return meetsRequeriments != conditionsNeeded;
		case SwitchValue.GreaterOrEqual:
			return meetsRequeriments >= conditionsNeeded;
		case SwitchValue.LesserOrEqual:
			return meetsRequeriments <= conditionsNeeded;
		}
	}
	
	bool MeetsRequeriments( TalkCondition condition )
	{		
		// A TalkCondition passes only if every one of its sub-checks passes. Index i reads
		// conditionType, conditionValue, value, and either switchCondition or itemId, so these
		// arrays must line up.
		for( int i = 0; i < condition.conditionType.Length; ++i )
		{
		
			switch( condition.conditionType[ i ] )
			{
			case ConditionType.Switch:
				switch( condition.conditionValue[ i ] )
				{
				case SwitchValue.Equal:
					if( !pData.Switchs.EqualValue( condition.switchCondition[ i ], condition.value[ i ] )  )
						return false;
					break;
				case SwitchValue.Different:
					if( pData.Switchs.EqualValue( condition.switchCondition[ i ], condition.value[ i ] ) )
						return false;
					break;
				case SwitchValue.GreaterOrEqual:
					if( !pData.Switchs.GreaterThan( condition.switchCondition[ i ], condition.value[ i ] ) )
						return false;
					break;
				case SwitchValue.LesserOrEqual:					
					if( !pData.Switchs.LesserThan( condition.switchCondition[ i ], condition.value[ i ] ) )
						return false;
					break;
				}
				break;
			case ConditionType.Item:
				switch( condition.conditionValue[ i ] )
				{
				case SwitchValue.Equal:
					// Item checks compare the amount in the allGear entry at itemId directly
					// against value.
					if( pData.allGear[ condition.itemId[ i ] ].amount != condition.value[ i ] )
						return false;
					break;
				case SwitchValue.Different:
					if( pData.allGear[ condition.itemId[ i ] ].amount == condition.value[ i ] )
						return false;
					break;
				case SwitchValue.GreaterOrEqual:
					if( pData.allGear[ condition.itemId[ i ] ].amount < condition.value[ i ] )
						return false;
					break;
				case SwitchValue.LesserOrEqual:
					if( pData.allGear[ condition.itemId[ i ] ].amount > condition.value[ i ] )
						return false;
					break;
				}
				break;
			}
		}
		
		return true;
	}
}
