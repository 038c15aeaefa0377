/*
 * Flies a reward icon and label from a start to an end position over about two seconds. It then
 * calls the given callback and destroys itself.
 */
using UnityEngine;

public class RewardMover : MonoBehaviour
{
    private const float MOVE_SPEED_COEF = 0.5f;
    public delegate void ReturnDelegate();

    ReturnDelegate _moveFinished;
    Transform _tr;
    UISprite _sprite;
    UILabel _label;
    float _delta;
	Vector3 _endPos;
	Vector3 _startPos;

    void Awake()
    {
        _tr = transform;
        _tr.localScale = Vector3.one / 320f;
        _sprite = gameObject.GetComponentInChildren<UISprite>();
        _label = gameObject.GetComponentInChildren<UILabel>();
        // Any value of 1 or more keeps Update idle until SetData resets it to zero and starts the
        // move.
        _delta = 10f;
    }

    public void SetData(Vector3 startPos, Vector3 endPos, string icon, string lebel, ReturnDelegate moveFinished)
    {
        _tr.position = startPos;
		_startPos = startPos;
		_endPos = endPos;
        _sprite.spriteName = icon;
        _label.text = lebel;
        _moveFinished = moveFinished;
        _delta = 0f;
    }

    void Update()
    {
        if (_delta < 1f)
        {
            _tr.position = Vector3.Lerp(_startPos, _endPos, _delta);
            // Grows by 0.5 per second, so the move takes about 2 seconds. The position is set
            // before the increment, so the last frame stops just short of the end point.
            _delta += Time.deltaTime * MOVE_SPEED_COEF;
            if (_delta >= 1f)
            {
                _moveFinished();
                Destroy(gameObject);
            }
        }
    }
}
