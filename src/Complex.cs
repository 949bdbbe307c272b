using System;

namespace Acoustics
{
    /// <summary>
    /// Complex number class.
    /// </summary>
    public class Complex
    {
        /// <summary>
        /// Complex is a reference type, so assignment shares one object. Clone gives a separate
        /// copy, so Set, Conjugate or indexer writes on it do not reach the source.
        /// </summary>
        private double m_real;
        private double m_imag;

        /// <summary>
        /// Constructor.
        /// </summary>
        public Complex()
        {
            m_real = 0;
            m_imag = 0;
        }

        /// <summary>
        /// Constructor from real and imaginary parts.
        /// </summary>
        /// <param name="real"> Real part [double].</param>
        /// <param name="imag"> Imaginary part [double].</param>
        public Complex(double real, double imag)
        {
            m_real = real;
            m_imag = imag;
        }

        /// <summary>
        /// Returns a complex number as a copy of the current object.
        /// </summary>
        public Complex Clone()
        {
            return new Complex(m_real, m_imag);
        }

        /// <summary>
        /// Real part property.
        /// </summary>
        public double Real
        {
            get { return m_real; }
            set { m_real = value; }
        }

        /// <summary>
        /// Imaginary part property.
        /// </summary>
        public double Imaginary
        {
            get { return m_imag; }
            set { m_imag = value; }
        }

        /// <summary>
        /// Sets the values of the real and imaginary parts of the complex number.
        /// </summary>
        /// <param name="real"> Real part [double].</param>
        /// <param name="imag"> Imaginary part [double].</param>
        public void Set(double real, double imag)
        {
            m_real = real;
            m_imag = imag;
        }

        /// <summary>
        /// Sets the real and imaginary parts of the complex number to 0.
        /// </summary>
        public void Reset()
        {
            m_real = 0;
            m_imag = 0;
        }

        /// <summary>
        /// Indexes the real and imaginary parts of the complex number.
        /// </summary>
        public double this[int iIndex]
        {
            // Any index other than 0, including negative ones, reads or writes the imaginary part.
            // No index is rejected.
            get
            {
                if (iIndex == 0)
                {
                    return m_real;
                }
                else
                {
                    return m_imag;
                }
            }
            set
            {
                if (iIndex == 0)
                {
                    m_real = value;
                }
                else
                {
                    m_imag = value;
                }
            }
        }

        /// <summary>
        /// C# operator '+' overload for complex number addition.
        /// </summary>
        /// <param name="cA"> Left operand [Complex].</param>
        /// <param name="cB"> Right operand [Complex].</param>
        /// <returns> Complex number [Complex].</returns>
        /// <example> a = b + c, where a, b and c are variables of type Complex.</example>
        public static Complex operator +(Complex cA, Complex cB)
        {
            return new Complex(cA[0] + cB[0], cA[1] + cB[1]);
        }

        /// <summary>
        /// C# operator '-' overload for complex number subtraction.
        /// </summary>
        /// <param name="cA"> Left operand [Complex].</param>
        /// <param name="cB"> Right operand [Complex].</param>
        /// <returns> Complex number [Complex].</returns>
        /// <example> a = b - c, where a, b and c are variables of type Complex.</example>
        public static Complex operator -(Complex cA, Complex cB)
        {
            return new Complex(cA[0] - cB[0], cA[1] - cB[1]);
        }

        /// <summary>
        /// C# operator '*' overload for complex number multiplication.
        /// </summary>
        /// <param name="cA"> Left operand [Complex].</param>
        /// <param name="cB"> Right operand [Complex].</param>
        /// <returns> Complex number [Complex].</returns>
        /// <example> a = b * c, where a, b and c are variables of type Complex.</example>
        public static Complex operator *(Complex cA, Complex cB)
        {
            // (a+bi)(c+di) = (ac-bd) + (bc+ad)i; for example (1+2i)(3+4i) gives -5+10i.
            return new Complex(cA[0] * cB[0] - cA[1] * cB[1], cA[1] * cB[0] + cA[0] * cB[1]);
        }

        /// <summary>
        /// Scalar multiplication for Complex Number.
        /// </summary>
        /// <param name="dFactor"> Scalar factor [double].</param>
        /// <param name="cCplx"> Complex Number class [Complex].</param>
        /// <returns> Complex Number class [Complex].</returns>
        public static Complex operator *(double dFactor, Complex cCplx)
        {
            return new Complex(dFactor * cCplx[0], dFactor * cCplx[1]);
        }

        /// <summary>
        /// Scalar multiplication for Complex Number.
        /// </summary>
        /// <param name="cCplx"> Complex Number class [Complex].</param>
        /// <param name="dFactor"> Scalar factor [double].</param>
        /// <returns> Complex Number class [Complex].</returns>
        public static Complex operator *(Complex cCplx, double dFactor)
        {
            return new Complex(dFactor * cCplx[0], dFactor * cCplx[1]);
        }

        /// <summary>
        /// C# operator '/' overload for complex number division.
        /// </summary>
        /// <param name="cA"> Left operand [Complex].</param>
        /// <param name="cB"> Right operand [Complex].</param>
        /// <returns> Complex number [Complex].</returns>
        /// <example> a = b / c, where a, b and c are variables of type Complex.</example>
        public static Complex operator /(Complex cA, Complex cB)
        {
            // Multiplies by the conjugate of cB and scales by 1/|cB|^2, so (1+2i)/(3+4i) =
            // (11+2i)/25 = 0.44+0.08i. A zero divisor raises no exception: 1/0 is infinity, and
            // infinity times 0 gives NaN parts.
            return (1 / (cB[0] * cB[0] + cB[1] * cB[1])) *
                    new Complex(cA[0] * cB[0] + cA[1] * cB[1], cA[1] * cB[0] - cA[0] * cB[1]);
        }

        /// <summary>
        /// Division of a double by a complex number.
        /// </summary>
        /// <param name="dNumerator"> Numerator [double].</param>
        /// <param name="cCplx"> Denominator [Complex].</param>
        /// <returns> Resulting complex number [Complex].</returns>
        public static Complex operator /(double dNumerator, Complex cCplx)
        {
            // d/(a+bi) = d(a-bi)/(a^2+b^2); for example 2/(1+i) gives 1-i.
            return (dNumerator / (cCplx[0] * cCplx[0] + cCplx[1] * cCplx[1])) *
                    new Complex(cCplx[0], -cCplx[1]);
        }

        /// <summary>
        /// Division of a complex number by a double.
        /// </summary>
        /// <param name="cCplx"> Numerator [Complex].</param>
        /// <param name="dDenominator"> Denominator [double].</param>
        /// <returns> Resulting complex number [Complex].</returns>
        public static Complex operator /(Complex cCplx, double dDenominator)
        {
            // Scales by the reciprocal, so a zero denominator yields infinite or NaN parts instead
            // of an exception.
            return (1 / dDenominator) * new Complex(cCplx[0], cCplx[1]);
        }

        /// <summary>
        /// C# operator "==" overload for complex number equality.
        /// </summary>
        /// <param name="cA"> Left operand [Complex].</param>
        /// <param name="cB"> Right operand [Complex].</param>
        /// <returns> Result [bool].</returns>
        /// <example> a = b == c, where a is a boolean variable and b and c are variables of type Complex.</example> 
        public static bool operator ==(Complex cA, Complex cB)
        {
            // Exact floating-point comparison of both parts. Results that differ only by rounding
            // are unequal, and a NaN part never compares equal.
            return cA[0] == cB[0] && cA[1] == cB[1];
        }

        /// <summary>
        /// C# operator "!=" overload for complex number inequality.
        /// </summary>
        /// <param name="cA"> Left operand [Complex].</param>
        /// <param name="cB"> Right operand [Complex].</param>
        /// <returns> Result [bool].</returns>
        /// <example> a = b != c, where a is a boolean variable and b and c are variables of type Complex.</example>
        public static bool operator !=(Complex cA, Complex cB)
        {
            return !(cA == cB);
        }

        /// <summary>
        /// Conjugates this complex number.
        /// </summary>
        public void Conjugate()
        {
            // Changes this object in place; GetConjugate leaves it unchanged and returns a new
            // one.
            m_imag = -m_imag;
        }

        /// <summary>
        /// Returns the conjugate copy of this complex number.
        /// </summary>
        /// <returns> Complex number class.</returns>
        public Complex GetConjugate()
        {
            return new Complex(m_real, -m_imag);
        }

        /// <summary>
        /// Returns the magnitude (absolute value) of the complex number.
        /// </summary>
        public double Magnitude
        {
            // 3+4i gives 5. Squaring each part can overflow to infinity when a part exceeds about
            // 1.3e154, even if the true magnitude fits in a double.
            get { return (System.Math.Sqrt(m_real * m_real + m_imag * m_imag)); }
        }

        /// <summary>
        /// Returns the phase angle in radians.
        /// </summary>
        private double ComputeAngle()
        {
            // Special treatment is required since the standard arctan function returns a value
            // between -PI/2 and +PI/2. Expanded to encompass all four quadrants.

            if (m_real == 0)
                if (m_imag < 0)
                    return (-Math.PI / 2);
                else
                    return (Math.PI / 2);

            // The zero-real test above has already returned, so 0+0i yields PI/2 and no Atan below
            // divides by zero. A negative real axis gives PI, never -PI, so every result lies in
            // (-PI, PI].
            if (m_imag == 0)
                if (m_real < 0)
                    return Math.PI;
                else
                    return 0.0;

            // In the left half-plane Atan gives the angle of the opposite quadrant, so PI is added
            // or subtracted to move it back: -1-1i gives -PI + PI/4 = -3PI/4.
            if (m_real > 0)
                return (Math.Atan(m_imag / m_real));
            else
                if (m_imag > 0)
                return (Math.PI + Math.Atan(m_imag / m_real));
            else
                return (-Math.PI + Math.Atan(m_imag / m_real));
        }

        /// <summary>
        /// Returns the phase angle of the current object in radians.
        /// </summary>
        public double Angle
        {
            get { return (ComputeAngle()); }
        }

        /// <summary>
        /// Sets magnitude and angle (radians) of real and imaginary part.
        /// </summary>
        public void SetPolar(double magnitude, double angle)
        {
            // Inputs are not normalised. A negative magnitude points the opposite way, and Angle
            // later reads back a value in (-PI, PI] rather than the angle given.
            m_real = magnitude * System.Math.Cos(angle);
            m_imag = magnitude * System.Math.Sin(angle);
        }

        /// <summary>
        /// Returns the dB representation of the magnitude of the current object.
        /// </summary>
        public double PowerDb
        {
            // 10*log10(|z|^2), which equals 20*log10(|z|); 3+4i gives 10*log10(25), about 13.98
            // dB. Zero gives negative infinity.
            get { return (10.0 * System.Math.Log10(m_real * m_real + m_imag * m_imag)); }
        }

        /// <summary>
        /// Sets the magnitude and angle(rad) based on dB magnitude.
        /// </summary>
        public void SetPolarDb(double levelDb, double angle)
        {
            // The amplitude is 10^(dB/20), the inverse of PowerDb: 20 dB sets magnitude 10, and
            // PowerDb then returns 20.
            SetPolar(System.Math.Pow(10, levelDb / 20), angle);
        }
    }
}
