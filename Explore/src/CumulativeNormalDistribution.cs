using System;

namespace TaldeRo.RelevanceFeedback
{
	/// <summary>
	/// Implements the distribution function of the normal distribution.
	/// 
	/// Usage example:
	/// public double CumulativeNormalDistribution(double x)
	/// {
	///    CumulativeNormalDistribution cnd = new CumulativeNormalDistribution();
	///    return cnd.ValueOf(x);
	/// }
	/// </summary>
	/// <remarks>
	/// This implementation is based on the incomplete gamma function:
	/// 
	/// CND(x) = (P(0.5, x^2)+1)/2 
	/// 
	/// where P(a,t) is defined as P(a,t) = (GammaIncomplete(a, t)) / (Gamma(a)).
	/// 
	/// P(a,t) is the incomplete gamma function often implemented for statistics as 
	///  "lower regularized gamma function.". 
	/// 
	/// We do not rely on the closed form equation given in Handbook of Mathematical Functions
	/// Edited by Milton Abramowitz and Irene A. Stegun, since it is only accurate to about
	/// 7.5 x 10^-8
	/// </remarks>
	public class CumulativeNormalDistribution
	{
		/// <summary>
		/// Default constructor. 
		/// Sets the mean and sigma fields of this object to 0 and 1.
		/// Using this constructor one can compute the standard normal.
		/// </summary>
		public CumulativeNormalDistribution()
		{
			mean = 0.0;
			sigma = 1.0;
		}

		/// <summary>
		/// This constructor allows one to explicitly specify the mean and sigma.
		/// </summary>
		/// <param name="mean">The mean of the distribution</param>
		/// <param name="sigma">The standard deviation of the distribution.</param>
		public CumulativeNormalDistribution(double mean, double sigma)
		{
			this.mean = mean;
			this.sigma = sigma;
		}

		/// <summary>
		/// Returns the value of the function at a given point.
		/// </summary>
		/// <param name="x">The value to evaluate the function at.</param>
		/// <returns>The value of this function at the specified point.</returns>
		public double ValueOf(double x)
		{
			// Standardise and divide by sqrt 2 for the erf form; x equal to mean gives z = 0 and
			// the result 0.5.
			x = (x - mean) / (System.Math.Sqrt(2) * sigma);
			double p = 0;

			if (x != 0)
			{
				if (Double.IsPositiveInfinity(x))
					p = 1.0;

				else if (Double.IsNegativeInfinity(x))
					p = -1.0;

				else if (x >= 0)
					p = IncompleteGamma(0.5, (x * x));

				else
					p = -IncompleteGamma(0.5, (x * x));
			}
			return (p + 1) / 2;
		}

		/// <summary>
		/// Returns the value of the regularized lower incomplete gamma function at a given point.
		/// </summary>
		/// <param name="a">Parameter of the gamma function.</param>
		/// <param name="x">Parameter of the gamma function.</param>
		private static double IncompleteGamma(double a, double x)
		{
			double gammax = 0;
			// For x < a + 1 the series converges fast; above that the continued fraction is used,
			// as in the usual split for P(a, x).
			if (x < (a + 1))
				gammax = IncompleteGammaSer(a, x);
			else
				gammax = IncompleteGammaFract(a, x);

			return gammax;
		}

		/// <summary>
		/// Evaluate the incomplete gamma function for given a and x.
		/// </summary>
		/// <param name="a">Argument to the incomplete gamma function.</param>
		/// <param name="x">Argument to the incomplete gamma function.</param>
		/// <returns>The value of the incomplete gamma function.</returns>
		private static double IncompleteGammaSer(double a, double x)
		{
			int n = 0;
			double sum = 0;
			bool cont = true;
			double a0 = a;
			// Series for P(a,x) = e^-x x^a / Gamma(a+1) * sum x^n / ((a+1)...(a+n)), accumulated
			// in ap.
			double ap = 1.0 / a;
			double del = ap;
			double lng = LogGamma(a);

			while (cont)
			{
				n++;
				a++;
				del = del * (x / a);
				ap += del;

				if (System.Math.Abs(del) < System.Math.Abs(ap) * igfeps)
				{
					sum = ap * System.Math.Exp(-x + a0 * System.Math.Log(x) - (lng));
					cont = false;
				}

				// The result is returned after igfiter terms even if igfeps was not reached.
				if (n >= igfiter)
				{
					cont = false;
					sum = ap * System.Math.Exp(-x + a0 * System.Math.Log(x) - (lng));
				}
			}

			return sum;
		}

		/// <summary>
		/// Evaluate the incomplete gamma function for given a and x.
		/// </summary>
		/// <param name="a">Argument to the incomplete gamma function.</param>
		/// <param name="x">Argument to the incomplete gamma function.</param>
		/// <returns>The value of the incomplete gamma function.</returns>
		private static double IncompleteGammaFract(double a, double x)
		{
			int i = 0;
			double an = 0;
			double ans = 0;
			double ax0 = 0;
			double p = 0;
			double g = 0;
			double gin = 0;
			double rn = 0;

			bool cont = true;

			g = LogGamma(a);
			ax0 = 0;
			rn = 0.0;
			p = x - a + 1;
			rn = 1 / p;

			//Setting large numbers. I know I should use Single.MaxValue,
			//Double.MaxValue, but this is faster.
			double del = 9.999999999999999E+299;
			double sum = rn;

			while (cont)
			{
				i++;
				an = Convert.ToDouble(i);
				// Continued fraction for Q(a,x) by the modified Lentz method; rn and del are its C
				// and D terms.
				ax0 = -an * (an - a);
				p += 2;
				rn = ax0 * rn + p;

				// FPMIN keeps the denominators away from zero so the next division cannot
				// overflow.
				if (System.Math.Abs(rn) < FPMIN)
					rn = FPMIN;

				del = p + ax0 / del;

				if (System.Math.Abs(del) < FPMIN)
					del = FPMIN;

				rn = 1 / rn;
				ans = rn * del;
				sum = sum * ans;

				if (System.Math.Abs(ans - 1.0) < igfeps)
					cont = false;

				if (i >= igfiter)
					cont = false;
			}

			// The fraction gives Q, the upper part, so P = 1 - Q.
			gin = 1 - (System.Math.Exp(-x + a * System.Math.Log(x) - (g)) * sum);

			return gin;
		}

		/// <summary>
		/// Returns the value of the natural logorithm of the gamma function at a given point.
		/// </summary>
		/// <param name="x">Value to evaluate the log gamma at.</param>
		/// <returns>The value of the log gamma at point x.</returns>
		private static double LogGamma(double x)
		{
			double ans = 0;
			double y = x;
			// Lanczos approximation with gamma 5 and six terms after lgfCoeff[0].
			double tmp = x + lgfGamma + .5;
			double ser = lgfCoeff[0];

			if (x >= 0)
			{
				// For whole x, log Gamma(x) = log((x-1)!) = log(x!) - log x; x = 5 gives log 120 -
				// log 5 = log 24.
				if ((x >= 1.0) && ((x - (int)x) == 0))
					ans = (LogFactorial(x) - Math.Log(x));

				else
				{
					tmp -= (x + .5) * System.Math.Log(tmp);

					for (int i = 1; i <= lgfN; i++)
						ser = ser + (lgfCoeff[i] / ++y);

					ans = System.Math.Log(Math.Sqrt(2 * System.Math.PI) * ser / x) - tmp;
				}
			}
			else
			{
				// Reflection formula Gamma(x) = pi / (Gamma(1-x) sin(pi x)) for negative x.
				ans = System.Math.PI / (Gamma(1 - x) * System.Math.Sin(System.Math.PI * x));
				if (!Double.IsInfinity(ans))
				{
					if (ans < 0) throw new ArgumentException("The gamma function is negative.");
					ans = System.Math.Log(ans);
				}
			}
			return ans;
		}
		
		/// <summary>
		/// Computes the gamma function on a given value.
		/// </summary>
		/// <param name="x">Value to compute gamma(x) at.</param>
		/// <returns>The value of the gamma function at point x.</returns>
		private static double Gamma(double x)
		{
			double ret = 0;
			double ser = lgfCoeff[0];
			double y = x;
			double tmp = x + lgfGamma + .5;

			if (x >= 0)
			{
				if ((x >= 1.0) && ((x - (int)x) == 0))
					ret = (Factorial(x) / x);
						
				else
				{
					tmp = (System.Math.Pow(tmp, x + 0.5)) * (System.Math.Exp(-tmp));

					for (int i = 1; i <= lgfN; i++)
						ser = ser + (lgfCoeff[i] / ++y);

					ret = tmp * (System.Math.Sqrt(2 * System.Math.PI)) * ser / x;
				}
			}
			else
			{
				// Reflection with Gamma(-x) and x Gamma(x) = Gamma(x+1), so the recursion calls
				// itself only with a positive argument.
				ret = (-System.Math.PI) / (x * Gamma(-x) * System.Math.Sin(System.Math.PI * x));
			}
			return ret;
		}

		/// <summary>
		/// Returns the factorial of a given number.
		/// </summary>
		/// <param name="n">Argument for which the factorial is computed.</param>
		/// <returns>n!</returns>
		private static double Factorial(double n)
		{
			if ((n < 0) || ((n - (int)n) != 0)) throw new ArgumentOutOfRangeException("n must be a positive integer.");
			int nn = (int)n;
			double fact = 1;
			// Computed as a double product, so it overflows to infinity above 170.
			for (int i = 1; i <= nn; i++)
				fact = fact * i;
			return fact;
		}

		/// <summary>
		/// Computes the log factorial of a given number.
		/// </summary>
		/// <param name="n">Argument for which the log factorial is computed.</param>
		/// <returns>log(n!)</returns>
		private static double LogFactorial(double n)
		{
			if ((n < 0) || ((n - (int)n) != 0)) throw new ArgumentOutOfRangeException("n must be a positive integer.");
			int nn = (int)n;
			double fact = 0;
			for (int i = 2; i <= nn; i++)
				fact += System.Math.Log(i);
			return fact;
		}

		#region Objects
		private const double FPMIN = 1e-300;

		private double mean;
		private double sigma;

		private static int lgfN = 6;
		/// <summary>
		/// Coefficients of the Lanczos series used by LogGamma and Gamma; lgfCoeff has lgfN + 1
		/// entries.
		/// </summary>
		private static double[] lgfCoeff = new double[]{1.000000000190015, 76.18009172947146, -86.50532032941678, 
														  24.01409824083091, -1.231739572450155, .1208650973866179E-2,
														  -.5395239384953E-5};
		private static double lgfGamma = 5.0;

		private static int igfiter = 1000;
		private static double igfeps = 1.0E-8;
		#endregion
	}
}
