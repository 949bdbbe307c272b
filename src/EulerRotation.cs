using System;

namespace Acoustics
{
    /// <summary>
    /// generic RotationMatrix class
    /// </summary>
    public class EulerRotation
    {
        /// <summary>
        /// indicates that the rotation matrix is valid
        /// </summary>
        private bool isValid;

        /// <summary>
        /// transposed (inverse) rotation matrix
        /// </summary>
        private readonly double[,] inverseMatrix = new double[3, 3];

        /// <summary>
        /// rotation matrix
        /// </summary>
        private readonly double[,] matrix = new double[3, 3];

        /// <summary>
        /// angles in radians
        /// </summary>
        private readonly double[] angles = new double[3];

        // -------------------------------------PUBLIC ZONE-------------------------------------

        /// <summary>
        /// constructor
        /// </summary>
        public EulerRotation()
        {
            this.angles[0] = 0.0;
            this.angles[1] = 0.0;
            this.angles[2] = 0.0;
            // The matrices are not built yet; the first Rotate or InverseRotate call builds them
            // through Update.
            this.isValid = false;
        }

        /// <summary>
        /// constructor
        /// </summary>
        public EulerRotation(double[] rotations)
        {
            // The values are copied into the angles array, so later changes to the caller's array
            // have no effect. At least three elements are required.
            angles[0] = rotations[0];
            angles[1] = rotations[1];
            angles[2] = rotations[2];
            isValid = false;
        }

        /// <summary>
        /// constructor
        /// </summary>
        public EulerRotation(double dX, double dY, double dZ)
        {
            angles[0] = dX;
            angles[1] = dY;
            angles[2] = dZ;
            isValid = false;
        }

        /// <summary>
        /// PUBLIC
        /// </summary>
        /// <param name="arThetas"></param>
        public void SetAngles(double[] arThetas)
        {
            // Every angle setter clears isValid, so the cached matrices are rebuilt before the
            // next use.
            angles[0] = arThetas[0];
            angles[1] = arThetas[1];
            angles[2] = arThetas[2];
            isValid = false;
        }

        /// <summary>
        /// PUBLIC
        /// </summary>
        /// <param name="t1"></param>
        /// <param name="t2"></param>
        /// <param name="t3"></param>
        public void SetAngles(double t1, double t2, double t3)
        {
            angles[0] = t1;
            angles[1] = t2;
            angles[2] = t3;
            isValid = false;
        }

        /// <summary>
        /// PUBLIC
        /// static method producing a 3x3 matrix rotation
        /// </summary>
        /// <param name="t1"></param>
        /// <param name="t2"></param>
        /// <param name="t3"></param>
        /// <param name="Rot"></param>
        public static void ComputeMatrix(double t1, double t2, double t3, double[,] Rot)
        {
            double ct1 = Math.Cos(t1);
            double st1 = Math.Sin(t1);
            double ct2 = Math.Cos(t2);
            double st2 = Math.Sin(t2);
            double ct3 = Math.Cos(t3);
            double st3 = Math.Sin(t3);
            // Rot is filled with the angles in radians. The layout is a rotation about the third
            // axis by t1, then the first by t2, then the second by t3. Rot must be at least 3x3
            // and is overwritten in full.
            Rot[0, 0] = ct1 * ct3 - st2 * st1 * st3;
            Rot[1, 0] = st1 * ct3 + st2 * ct1 * st3;
            Rot[2, 0] = ct2 * st3;
            Rot[0, 1] = -ct2 * st1;
            Rot[1, 1] = ct2 * ct1;
            Rot[2, 1] = -st2;
            Rot[0, 2] = -ct1 * st3 - st2 * st1 * ct3;
            Rot[1, 2] = -st1 * st3 + st2 * ct1 * ct3;
            Rot[2, 2] = ct2 * ct3;
        }

        /// <summary>
        /// PUBLIC
        /// static method producing the transposed 3x3 matrix rotation
        /// </summary>
        /// <param name="t1"></param>
        /// <param name="t2"></param>
        /// <param name="t3"></param>
        /// <param name="Rot"></param>
        public static void ComputeTransposedMatrix(double t1, double t2, double t3, double[,] Rot)
        {
            double ct1 = Math.Cos(t1);
            double st1 = Math.Sin(t1);
            double ct2 = Math.Cos(t2);
            double st2 = Math.Sin(t2);
            double ct3 = Math.Cos(t3);
            double st3 = Math.Sin(t3);
            // The same nine terms as ComputeMatrix, with the row and column indices swapped. For a
            // rotation matrix the transpose is its inverse.
            Rot[0, 0] = ct1 * ct3 - st2 * st1 * st3;
            Rot[0, 1] = st1 * ct3 + st2 * ct1 * st3;
            Rot[0, 2] = ct2 * st3;
            Rot[1, 0] = -ct2 * st1;
            Rot[1, 1] = ct2 * ct1;
            Rot[1, 2] = -st2;
            Rot[2, 0] = -ct1 * st3 - st2 * st1 * ct3;
            Rot[2, 1] = -st1 * st3 + st2 * ct1 * ct3;
            Rot[2, 2] = ct2 * ct3;
        }

        /// <summary>
        /// PUBLIC
        /// static method computing the euler angles (out) from 3x3 matrix (in)
        /// </summary>
        /// <param name="t1"></param>
        /// <param name="t2"></param>
        /// <param name="t3"></param>
        /// <param name="P"></param>
        /// <param name="thetaz"></param>
        /// <param name="thetay"></param>
        /// <param name="thetax"></param>
        public static void ExtractAngles(double t1, double t2, double t3, double[,] P, out double thetaz, out double thetay, out double thetax)
        {
            int i;
            int j;
            double c1;
            var R = new double[3, 3];
            var mtxF = new double[3, 3];
            double theta1 = t1;
            double theta2 = t2;
            double theta3 = t3;
            // R is the rotation for the supplied angles. mtxF becomes P times R, so the extracted
            // angles describe P applied after that rotation.
            ComputeMatrix(theta1, theta2, theta3, R);
            for (i = 0; i <= 2; i++)
            {
                for (j = 0; j <= 2; j++)
                {
                    mtxF[j, i] = P[j, 0] * R[0, i] + P[j, 1] * R[1, i] + P[j, 2] * R[2, i];
                }
            }
            // The middle angle comes from one element of the matrix. SafeAsin keeps rounding just
            // past 1 from producing NaN.
            theta2 = MathUtil.SafeAsin(-mtxF[2, 1]);
            c1 = Math.Cos(theta2);
            // This branch runs when the cosine is zero up to rounding (gimbal lock): the cosine of
            // a quarter turn is about 6e-17, and a sine one step below 1 gives about 1.5e-8. The
            // first and third angles cannot be separated there, so the third is fixed at 0 and the
            // whole turn is put into the first.
            if (Math.Abs(c1) < 1e-7)
            {
                theta3 = 0.0;
                theta1 = -MathUtil.SafeAsin(-mtxF[1, 0]);
                if (-mtxF[0, 0] > 0.0)
                {
                    theta1 = Math.PI - theta1;
                }
            }
            else
            {
                theta1 = MathUtil.SafeAsin(-mtxF[0, 1] / c1);
                // Asin alone covers only half a turn. The sign of a second element chooses the
                // other branch, pi minus the angle.
                if (-mtxF[1, 1] / c1 > 0.0)
                {
                    theta1 = Math.PI - theta1;
                }
                theta3 = -MathUtil.SafeAsin(-mtxF[2, 0] / c1);
                if (mtxF[2, 2] / c1 < 0.0)
                {
                    theta3 = Math.PI - theta3;
                }
            }
            // All three results are brought into [-pi, pi) by WrapAngle.
            thetaz = MathUtil.WrapAngle(theta1, Math.PI);
            thetay = MathUtil.WrapAngle(theta2, Math.PI);
            thetax = MathUtil.WrapAngle(theta3, Math.PI);
        }

        /// <summary>
        /// PUBLIC
        /// </summary>
        public void Update()
        {
            // Both the forward matrix and its transpose are rebuilt together, so they always come
            // from the same angles.
            EulerRotation.ComputeMatrix(this.angles[0], this.angles[1], this.angles[2], this.matrix);
            EulerRotation.ComputeTransposedMatrix(this.angles[0], this.angles[1], this.angles[2], this.inverseMatrix);
            this.isValid = true;
        }

        /// <summary>
        /// PUBLIC
        /// Simple transform acting directly (i.e. don't use OCS -> WCS) if arOut
        /// has dimension three.
        /// </summary>
        /// <param name="arOut"></param>
        /// <param name="clockwise"></param>
        public void Rotate(double[] arOut, bool clockwise)
        {
            // The product goes into a temporary because each output uses all three inputs. Writing
            // into arOut while computing would corrupt the later components.
            var aTemp = new double[3];
            if (!this.isValid)
            {
                this.Update();
            }
            // The clockwise flag selects the transposed matrix, which undoes the rotation that the
            // other branch applies.
            if (clockwise)
            {
                // Apply the inverse matrix
                for (int i = 0; i <= 2; i++)
                {
                    aTemp[i] = this.inverseMatrix[i, 0] * arOut[0] + this.inverseMatrix[i, 1] * arOut[1] + this.inverseMatrix[i, 2] * arOut[2];
                }
            }
            else
            {
                for (int i = 0; i <= 2; i++)
                {
                    aTemp[i] = this.matrix[i, 0] * arOut[0] + this.matrix[i, 1] * arOut[1] + this.matrix[i, 2] * arOut[2];
                }
            }
            for (int i = 0; i < 3; i++)
            {
                arOut[i] = aTemp[i];
            }
        }

        /// <summary>
        /// PUBLIC
        /// Simple transform acting directly
        /// </summary>
        /// <param name="arOut0"></param>
        /// <param name="arOut1"></param>
        /// <param name="arOut2"></param>
        /// <param name="clockwise"></param>
        public void RotateInPlace(ref double arOut0, ref double arOut1, ref double arOut2, bool clockwise)
        {
            // A temporary is used for the same reason as in Rotate: the three ref inputs are read
            // in full before any is overwritten.
            var aTemp = new double[3];
            if (!this.isValid)
            {
                this.Update();
            }

            if (clockwise)
            {
                // Apply the inverse matrix
                for (int i = 0; i <= 2; i++)
                {
                    aTemp[i] = this.inverseMatrix[i, 0] * arOut0 + this.inverseMatrix[i, 1] * arOut1 + this.inverseMatrix[i, 2] * arOut2;
                }
            }
            else
            {
                for (int i = 0; i <= 2; i++)
                {
                    aTemp[i] = this.matrix[i, 0] * arOut0 + this.matrix[i, 1] * arOut1 + this.matrix[i, 2] * arOut2;
                }
            }
            arOut0 = aTemp[0];
            arOut1 = aTemp[1];
            arOut2 = aTemp[2];
        }

        /// <summary>
        /// PUBLIC
        /// Combines the rotation matrix with the rotation given by the supplied angles
        /// and returns the resulting angles
        /// </summary>
        /// <param name="arOut0"></param>
        /// <param name="arOut1"></param>
        /// <param name="arOut2"></param>
        /// <param name="clockwise"></param>
        public void InverseRotateInPlace(ref double arOut0, ref double arOut1, ref double arOut2, bool clockwise)
        {
            // The three values are taken as angles, not as a vector. They are combined with the
            // current matrix through ExtractAngles, and the result replaces them.
            var aP = new double[3];
            if (!this.isValid)
            {
                this.Update();
            }
            if (clockwise)
            {
                EulerRotation.ExtractAngles(arOut0, arOut1, arOut2, this.inverseMatrix, out aP[0], out aP[1], out aP[2]);
            }
            else
            {
                EulerRotation.ExtractAngles(arOut0, arOut1, arOut2, this.matrix, out aP[0], out aP[1], out aP[2]);
            }
            arOut0 = aP[0];
            arOut1 = aP[1];
            arOut2 = aP[2];
        }

        /// <summary>
        /// Combines the rotation matrix with the rotation given by the supplied angles
        /// and returns the resulting angles
        /// </summary>
        /// <param name="arOut"></param>
        /// <param name="clockwise"></param>
        public void InverseRotate(double[] arOut, bool clockwise)
        {
            // This is the array form of InverseRotateInPlace. arOut needs at least three elements,
            // and its first three are replaced by the combined angles.
            var aP = new double[3];
            if (!this.isValid)
            {
                this.Update();
            }
            if (clockwise)
            {
                EulerRotation.ExtractAngles(arOut[0], arOut[1], arOut[2], this.inverseMatrix, out aP[0], out aP[1], out aP[2]);
            }
            else
            {
                EulerRotation.ExtractAngles(arOut[0], arOut[1], arOut[2], this.matrix, out aP[0], out aP[1], out aP[2]);
            }
            arOut[0] = aP[0];
            arOut[1] = aP[1];
            arOut[2] = aP[2];
        }
    }
}
