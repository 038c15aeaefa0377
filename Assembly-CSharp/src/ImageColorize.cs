/*
 * Sets the alpha or the whole color of every Image in a serialized array. Setting only the alpha
 * keeps each image's RGB.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageColorize : MonoBehaviour
{
	[SerializeField]
	private Image[] _imageArray;
		
	private void Start()
	{
		Debug.LogFormat("[ImageColorize] Start - OK");
	}
	
	private void Update()
	{
	}


	public void SetImageAlpha(float alpha)
	{
		for(int i=0; i<_imageArray.Length;i++)
		{
			// Color is a struct, so it is copied, edited and then assigned back.
			Color _color = _imageArray[i].color;
			_color.a = alpha;
			_imageArray[i].color = _color;
		}
	}
	
	public void SetImageColor(Color color)
	{
		for(int i=0; i<_imageArray.Length;i++)
		{
			_imageArray[i].color = color;
		}
	}
}
