/// <summary>
/// A fraction of two ints that scales ints with integer math and floats with float math.
/// </summary>
public struct Rational {
    public Rational( int n, int d ) {
        Numerator   = n;
        Denominator = d;
    }

    public float AsFloat() {
        return Numerator / (float) Denominator;
    }

    public static int operator *( int x, Rational fraction ) {
        // The multiplication happens before the division, so 7 times 2/3 is 14/3, which truncates
        // to 4.
        return x * fraction.Numerator / fraction.Denominator;
    }

    public static float operator *( float x, Rational fraction ) {
        return x * fraction.AsFloat();
    }

    public int Numerator;
    public int Denominator;
}
