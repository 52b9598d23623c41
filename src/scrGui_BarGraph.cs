/*
 * Drives a progress bar from a value clamped to rangeMin..rangeMax and normalised to 0..1. Heading
 * and value labels are filled and shown only in detailed mode.
 */
using UnityEngine;

public class scrGui_BarGraph : MonoBehaviour
{
	public SpriteText headingLabel;
	public SpriteText valueLabel;
	
	public string heading;
	
	public UnityEngine.Color colour = UnityEngine.Color.white;
	
	public float rangeMax;
	public float rangeMin;
	public float initValue;
	
	protected float _currValue;
	protected bool detailed;
	
	public bool vertical;
	
	public UIProgressBar guiBar;
	
	protected float barWidth;
	
	public float CurrValue
	{
		get
		{
			return _currValue;
		}
		set
		{
			_currValue = value;
			
			_currValue = Mathf.Clamp(_currValue, rangeMin, rangeMax);
			// The bar is unhidden for any value below the maximum; reaching the maximum does not
			// hide it here.
			if (_currValue != rangeMax)
			{
				guiBar.Hide(false);
			}
			
			// Example: with a range of 10 to 50, a value of 60 clamps to 50 and gives 1.0, and a
			// value of 20 gives 0.25.
			guiBar.Value = (_currValue - rangeMin) / (rangeMax - rangeMin);
			
			if (detailed)
			{
				if (headingLabel != null)
				{
					headingLabel.Text = heading;
				}
				if (valueLabel != null)
				{
					valueLabel.Text = _currValue + "/" + rangeMax;
				}
			}
		}
	}
	
	public bool Detailed
	{
		set
		{
			detailed = value;
			if (headingLabel != null)
			{
				// Switching detail mode only shows or hides the labels; their text updates on the
				// next value set.
				headingLabel.Hide(!detailed);
			}
			if (valueLabel != null)
			{
				valueLabel.Hide(!detailed);
			}
		}
		get
		{
			return detailed;
		}
	}
	
	void Start()
	{
		CurrValue = initValue;
	}
}
