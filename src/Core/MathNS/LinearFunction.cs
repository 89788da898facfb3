/*
 * Holds a slope and an intercept and evaluates the line at a given x.
 */
namespace Core.MathNS
{
    /// <summary>A straight line y = slope * x + intercept.</summary>
    public class LinearFunction
    {
        public LinearFunction(float slope, float intercept)
        {
            Slope = slope;
            Intercept = intercept;
        }

        public float Slope { get; private set; }

        public float Intercept { get; private set; }

        public float Evaluate(float x)
        {
            // For example, slope 2 and intercept 1 give 2 * 3 + 1 = 7 at x = 3.
            return Slope * x + Intercept;
        }
    }
}
