public struct Rational {
    public Rational( int n, int d ) {
        Numerator   = n;
        Denominator = d;
    }

    public float AsFloat() {
        // Float division, so 1/3 gives about 0.333 rather than 0; a zero Denominator yields
        // infinity or NaN.
        return (float) ( Numerator / (float) Denominator );
    }

    public static int operator *( int x, Rational d ) {
        // Multiplies before dividing in integers, so 10 * 1/3 gives 3 and the result truncates
        // toward zero.
        return x * d.Numerator / d.Denominator;
    }

    public static float operator *( float x, Rational d ) {
        return x * d.AsFloat();
    }

    public int Numerator;
    public int Denominator;
}
