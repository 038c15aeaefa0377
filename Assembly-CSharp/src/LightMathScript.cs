/*
 * Static float helpers for vector length, elevation angles, wrapping and comparing headings in
 * degrees, and easing a control value over time toward a limit or back to zero. The methods are
 * independent except that both control-easing methods use the Clamp defined here.
 */
using UnityEngine;

public static class LightMathScript  
{
	public static float Range(float x, float y, float z)
	{
		// Range gives the Euclidean length of (x, y, z); Range2 gives its square, without the
		// square root.
		return Mathf.Sqrt(Mathf.Pow(x,2)+Mathf.Pow(y,2)+Mathf.Pow(z,2));
	}
	public static float Range2(float x, float y, float z)
	{
		return Mathf.Pow(x,2)+Mathf.Pow(y,2)+Mathf.Pow(z,2);
	}
	
	public static float Elevation(float y, float range)
	{
		// 57.29578 converts radians to degrees; y/range must lie in [-1, 1], otherwise Asin
		// returns NaN.
		return Mathf.Asin(y/range)*57.29578f;
	}
	
	public static float ElevationRad(float y, float range)
	{
		return Mathf.Asin(y/range);
	}

	public static float Force360( float value )
	{
		//Устранение расхождения плавающей точки
		value = (int)(value*100f)/100f;
		
		// Truncated to two decimals toward zero, then wrapped into [0, 360); e.g. -30.127 becomes
		// -30.12 and then 329.88. Each loop pass moves one full turn.
		for(;value >= 360;value-=360){}
		for(;value < 0; value +=360){}
		return value;
	}
	
	public static float Force180( float value )
	{
		//Устранение расхождения плавающей точки
		value = (int)(value*100f)/100f;
		
		// Wraps into (-180, 180]; e.g. 270 gives -90 and -180 gives 180.
		for(;value > 180;value-=360){}
		for(;value <= -180; value +=360){}
		return value;
	}
	
	public static float AngleDifference(float direction1, float direction2) 
	{
		float diff = direction2 - direction1;
		// Signed shortest turn from direction1 to direction2; e.g. 350 to 10 gives -340, which
		// becomes -1 * (340 - 360) = 20.
		if(Mathf.Abs(diff) > 180) 
		{
			diff = Mathf.Sign(diff)*(Mathf.Abs(diff) - 360);
		}
		
		return diff;
	}
	
	public static float AngleBetweenDirections(float direction1, float direction2) 
	{
	    float diff = Mathf.Abs( direction1 - direction2 );
		
	    if (diff > 180.0f) 
		{
	        // Unsigned gap of at most 180 for inputs in [0, 360); e.g. 10 and 350 give 340, then
	        // 20.
	        diff = 360.0f - diff;
	    }
		
	    return diff;
	}
	
    public static float modifyControls(float value, float status, float speed, float limit, float deltaTime)
    {
        // A value beyond ±limit is pinned to the limit, and the local status is flipped so this
        // step moves back inward.
        if (value > limit) 
		{ 
			value = limit; 
			status = -1;
		}
        if (value < -limit) 
		{ 
			value = -limit; 
			status = 1;
		}

        if (status != 0)
		{
            return Clamp(value + deltaTime*status*speed, -limit, limit);
		}
        else 
		{
            // With status 0 the value decays toward zero without crossing it; e.g. value 0.5,
            // speed 1, deltaTime 0.1 gives 0.4.
            if (value > 0) return Clamp(value - deltaTime*speed, 0, limit);
            if (value < 0) return Clamp(value + deltaTime*speed, -limit, 0);
        }

        return value;
    }
	
	// status [-1, 0, 1]
    static public float modifyControlsFloatStatus(float value, float status, float speed, float limit, float deltaTime)
    {
		// A fractional status scales the cap; e.g. limit 10 and status 0.5 give maxVal 5.
		float maxVal = (Mathf.Abs(status) * limit);
		if(status != 0)
		{
			float delta = deltaTime*Mathf.Sign(status)*speed;
			float newVal = Clamp(value + delta, -maxVal, maxVal);
	
			float deltaPositiveValue = Mathf.Abs(delta);
			float ret = newVal;
			// If clamping moved the value more than one step, the value was outside the cap, so it
			// only steps one delta toward zero. E.g. value 8, cap 5, delta 0.1 gives 7.9 instead
			// of 5.
			if(Mathf.Abs(value - newVal) > (deltaPositiveValue + 0.001))
			{
				ret = Mathf.Sign(value) * (Mathf.Abs(value) - deltaPositiveValue);
			}
            return ret;
		}
        else 
		{
			if(value > 0) 
			{
				float delta = deltaTime * speed;
				// With status 0 maxVal is 0, so for a value larger than one step newVal clamps to
				// 0 and the check below sets value - delta instead; the value reaches 0 only when
				// it is within one step.
				float newVal = Clamp(value - delta, 0, maxVal);
				
				float ret = newVal;
				if(Mathf.Abs(value - newVal) > (delta + 0.001))
				{
					ret = value - delta;
				}
				return ret;
			}
            if(value < 0) 
			{
				float delta = deltaTime * speed;
				float newVal = Clamp(value + delta, -limit, 0);
				
				float ret = newVal;
				if(Mathf.Abs(value - newVal) > (delta + 0.001))
				{
					ret = value + delta;
				}
				return ret;
			} 
		}
        return value;
    }	
    
    public static float Clamp(float Value, float minValue, float maxValue)
    {
        if (Value < minValue) return minValue;
        else if (Value > maxValue) return maxValue;
        else return Value;
    }
	
	public static float Smoothing(float deviation,float maxDeviation,float value,float limit)
	{
		// Near zero, with a deviation under 10% of maxDeviation, the value is nudged one unit
		// opposite the deviation's sign.
		if(Mathf.Abs(value) < 1 && Mathf.Abs(deviation / maxDeviation) < 0.1f)
		{
			return value + (-Mathf.Sign(deviation));
		}
		
		if(Mathf.Abs(value) <= 90) 
		{
			// The correction is the scaled, negated deviation minus the current value; e.g.
			// deviation 2, maxDeviation 10, limit 30, value 5 gives -6 - 5 = -11, which is
			// returned.
			deviation = ((-deviation) * limit / maxDeviation) - value;
		}
		else
		{
			deviation = deviation * limit / maxDeviation;
			// Past ±90 the target is measured from ±180, taking its sign from value.
			deviation = Mathf.Sign(value) * 180 + deviation - value;
		}
		
		// A correction with the same sign as value (or a negative one when value is zero) yields
		// 0.
		if((value > 0 && deviation > 0) ||(value <= 0 && deviation < 0))
		{
			return 0;
		}
		
		if(!(Mathf.Abs(deviation) > 0.1))
		{
			// A correction of magnitude 0.1 or less becomes a 0.1 step toward zero.
			return 0.1f * Mathf.Sign(-value);
		}
		
		return deviation;
	}
}
