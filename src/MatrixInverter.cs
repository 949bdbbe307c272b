/*
 * Inverts a square matrix in place by Gauss-Jordan elimination along the diagonal, with each
 * diagonal entry serving in turn as pivot and no row exchanges. A zero pivot returns false and
 * leaves the matrix partly transformed.
 */
namespace Acoustics
{
    public class MatrixInverter
    {
        public static bool Invert(ref double[,] matrix)
        {
            // Only the first dimension is read, so the matrix must be square.
            int size = matrix.GetLength(0);
            int pivot;
            for (pivot = 0; pivot < size; pivot++)
            {
                if (matrix[pivot, pivot] == 0.0)
                {
                    return false;
                }
                matrix[pivot, pivot] = 1.0 / matrix[pivot, pivot];
                int row;
                for (row = 0; row < size; row++)
                {
                    if (row != pivot)
                    {
                        matrix[row, pivot] = -matrix[row, pivot] * matrix[pivot, pivot];
                        int column;
                        for (column = 0; column < size; column++)
                        {
                            if (column != pivot)
                            {
                                matrix[row, column] = matrix[row, column] + matrix[row, pivot] * matrix[pivot, column];
                            }
                        }
                    }
                }
                int col;
                for (col = 0; col < size; col++)
                {
                    if (col != pivot)
                    {
                        matrix[pivot, col] = matrix[pivot, pivot] * matrix[pivot, col];
                    }
                }
            }
            return true;
        }

        internal static void RunInversionDemo()
        {
            double[,] a = new double[,] 
            {{1.0, 2.0}, {3.0, 4.0}};

            // Traces to {{-2, 1}, {1.5, -0.5}}: pivot 0 gives {{1, 2}, {-3, -2}}, and pivot 1
            // completes the inverse.
            Invert(ref a);
        }
    }
}
