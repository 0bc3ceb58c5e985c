/*
 * Fills one mission row of the UI from a DataMission: the upper-cased description, a whole-number
 * percentage and a slider coloured by whether the mission is finished.
 */
using UnityEngine;

public class MissionElement : MonoBehaviour {
	
	public int rank;
	public UnityEngine.UI.Text textTitle;
	public UnityEngine.UI.Text textPercentage;
	public UnityEngine.UI.Image imageSlider;
	
	[SerializeField] private Color inProgressColor;
	[SerializeField] private Color completeColor;
	
	public void SetMissionValue(DataMission data)
	{
		textTitle.text = data.description.ToUpper();
		
		if(textPercentage != null)
		{
			// For example, progress 750 of target 1000 gives 75; progress 1200 gives 120, which is
			// clamped to 100.
			int _percentage = Mathf.Clamp(Mathf.RoundToInt(data.data.progress / data.target * 100f), 0, 100);
			
			textPercentage.text = string.Format("{0} %", _percentage);
		}
		
		if(imageSlider != null)
		{	
			imageSlider.fillAmount = data.data.progress/ data.target;
			
			imageSlider.color = data.data.isFinished == 0 ? inProgressColor : completeColor;
		}
	}
	
}
