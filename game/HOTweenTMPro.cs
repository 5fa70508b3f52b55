using TMPro;
using UnityEngine;

/// <summary>
/// Writes the serialized colours into TextMeshPro every frame, so tweening these fields animates
/// the text.
/// </summary>
[RequireComponent(typeof(TextMeshPro))]
public class HOTweenTMPro : MonoBehaviour {

	/// <summary>
	/// Created with a fixed FaceColor.
	/// For some reason faceColor of a TextMeshPro couldn't be animated with HOTween "ToColor" tween, for some reason (Unity 5.2, TMPro 1.0.55072)
	/// use HOTween "To" tween on FaceColor instead.
	/// </summary>
	
	public Color FaceColor;
	public Color OutlineColor;

	TextMeshPro mTextMeshProComponent;


	void Awake()
	{
		mTextMeshProComponent = GetComponent<TextMeshPro>();
	}


	void LateUpdate()
	{
        // Any colour set on the text elsewhere is overwritten here each frame.
        mTextMeshProComponent.faceColor = FaceColor;
        mTextMeshProComponent.outlineColor = OutlineColor;
	}
}
