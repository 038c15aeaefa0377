/*
 * Moves a projectile from its spawn point to a victim, or to a point 10 units ahead when there is
 * none, and destroys it once it comes within 0.1 units. Each frame, the curve parameter
 * bezierDelta grows by MoveSpeed. X and Z are interpolated in a straight line, and Y follows a
 * quadratic Bezier curve. SetBalt must be called before SetVictim, because SetVictim reads _isBalt
 * to choose between an arc and a flat path.
 */
using UnityEngine;
/// <summary>
/// Тут идет расчет все траектории передивжения и остальное.
/// </summary>
public class ArrowMover : MonoBehaviour {
	public float MoveSpeed = 0.001f * 0.2f;
    public float FastShootDistance = 5f;
    public float NoTargetShootDistance = 10f;
    private float height;
    private float distance;
	Transform _victimTransform;
	public Vector3 fakeVictimPosition;

    Vector3 startPos;
    Vector3 middle;
    float bezierDelta;
    bool _isBalt;
    void SetMoveSpeed(float speed)
    {
		MoveSpeed = speed;
	}
    void SetBalt(bool isBalt) {
        _isBalt = isBalt;
    }

	void SetVictim(GameObject victim)
	{
        startPos = transform.position;
	    if (victim != null)
	    {
	        _victimTransform = victim.transform;
	        this.transform.LookAt(_victimTransform);
	    }
	    else
	    {
	        fakeVictimPosition = startPos + this.transform.forward*10;
	    }
        if (!_isBalt)
	    {
            distance = Vector3.Distance(GetShootEndPosition(), startPos);
	        // height is used as the absolute Y of the Bezier control point, not an offset above
	        // startPos. For example, a distance of 9 gives a control Y of 3.
	        height = distance/3;

        transform.Rotate(Vector3.left, 15);
if(distance < FastShootDistance)
{
// At 0.1 per frame, t reaches 1 after about 10 frames.
MoveSpeed = 0.1f;
}
}
else
{
height = 0;
}
}
Vector3 GetShootEndPosition()
{
return _victimTransform != null? _victimTransform.position : fakeVictimPosition;
}
//Arrow is moving here
void Update()
{
transform.LookAt(GetShootEndPosition());
transform.position = BuildBezieLine(startPos, GetShootEndPosition(), bezierDelta);
bezierDelta+= MoveSpeed;
if(!_isBalt)
{
// This pitch is applied after the per-frame LookAt. Up to t 0.4 the nose tilts by t degrees, and
// after that it tilts the other way by 3t.
if(bezierDelta>0.4f)
{
transform.Rotate(Vector3.left, -3 * bezierDelta);
}else
{
transform.Rotate(Vector3.left, bezierDelta);
}
}

if(Vector3.Distance(transform.position, GetShootEndPosition()) < 0.1f)
{
SendArrowToPool();
}
}
void SendArrowToPool()
{
	Destroy(transform.gameObject);
}
Vector3 BuildBezieLine(Vector3 startPos, Vector3 needPos, float delta)
{
float x = LinearInterpolation(startPos.x,needPos.x,delta);
 float y = UnLinearInterpolation(startPos.y,height,needPos.y,delta);
float z = LinearInterpolation(startPos.z,needPos.z,delta);

return new Vector3(x,y,z);
}
float LinearInterpolation(float p0,float p1,float t)
{
float res = (1 - t) * p0 +  t * p1;

return res;
}
float UnLinearInterpolation(float p0, float p1, float p2, float t)
{
// This is a quadratic Bezier. For p0=0, p1=3, p2=0 and t=0.5, it gives 0.25*0 + 0.5*3 + 0.25*0 =
// 1.5.
float res = (1 - t) *  (1 - t) * p0 + 2 * t *(1 - t) * p1 + t*t*p2;

return res;
}
}
