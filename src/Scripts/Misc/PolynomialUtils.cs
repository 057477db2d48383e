using UnityEngine;

public static class PolynomialUtils {
    // The larger real root of a*x^2 + b*x + c = 0
    public static float SolveQuadratic(float a, float b, float c) {
        // A negative discriminant gives NaN from Mathf.Sqrt.
        float root = Mathf.Sqrt(b * b - 4f * a * c);
        return Mathf.Max((-b + root) / (2f * a), (-b - root) / (2f * a));
    }
}
