using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace Acoustics {
    /// <summary>
    /// Численное интегрирование функций по отрезкам с помощью квадратурных формул
    /// Гаусса с 3, 4, 5, 6 и 8 узлами на отрезке.
    /// </summary>
    public class Integrator {
        /// <summary>
        /// Интеграл функции по отрезку по формуле заданного порядка
        /// </summary>
        private static Double IntegrateSegment(IResponseCurve curve, Double start, Double end, Int32 order) {
            // The weights of each rule add up to 1 on the unit interval, so the weighted sum is
            // the mean over the segment, and multiplying by its length gives the integral.
            return AverageOnSegment(curve, start, end, order) * (end - start);
        } // private static Double IntegrateSegment(...)

        /// <summary>
        /// Среднее значение функции на отрезке по формуле заданного порядка;
        /// для неподдерживаемого порядка возвращается 0
        /// </summary>
        private static Double AverageOnSegment(IResponseCurve curve, Double start, Double end, Int32 order) {
            // The nodes lie on [0, 1] and are mapped to start + node * length. Example: on [2, 6]
            // the first three-point node is 2 + 0.11270166 * 4 ≈ 2.4508.
            Double length = end - start;

            Double sum = 0.0;

            Int32 i, j, k;

            switch (order) {
                case 3:
                    sum = sum + GaussRuleTables.Weights3[0] * curve.Evaluate(start + GaussRuleTables.Nodes3[0] * length);
                    sum = sum + GaussRuleTables.Weights3[1] * curve.Evaluate(start + GaussRuleTables.Nodes3[1] * length);
                    sum = sum + GaussRuleTables.Weights3[2] * curve.Evaluate(start + GaussRuleTables.Nodes3[2] * length);

                    break;
                case 4:
                    for (i = 0; i < GaussRuleTables.Nodes4.Length; i++) {
                        sum = sum + GaussRuleTables.Weights4[i] * curve.Evaluate(start + GaussRuleTables.Nodes4[i] * length);
                    }

                    break;
                case 5:
                    for (j = 0; j < GaussRuleTables.Nodes5.Length; j++) {
                        sum = sum + GaussRuleTables.Weights5[j] * curve.Evaluate(start + GaussRuleTables.Nodes5[j] * length);
                    }

                    break;
                case 6:
                    for (k = 0; k < GaussRuleTables.Nodes6.Length; k++) {
                        sum = sum + GaussRuleTables.Weights6[k] * curve.Evaluate(start + GaussRuleTables.Nodes6[k] * length);
                    }

                    break;
                case 8:
                    Int32 n = 0;

                    // A do-while suits only a non-empty table. The eight-point table always holds
                    // 8 entries.
                    do {
                        sum = sum + GaussRuleTables.Weights8[n] * curve.Evaluate(start + GaussRuleTables.Nodes8[n] * length);

                        n = n + 1;
                    } while (n < GaussRuleTables.Nodes8.Length);

                    break;
                // Any order other than 3, 4, 5, 6 or 8 leaves sum at zero, so the mean and the
                // integral both come out as 0 with no error.
                default:
                    break;
            }

            return sum;
        } // private static Double AverageOnSegment(...)

        /// <summary>
        /// Вычисляет среднее значение функции на каждом интервале, заданном соседними границами
        /// </summary>
        public static void IntegrateIntervals(IResponseCurve curve, Double[] marks, Double[] bounds, Double[] results) {
            // results.Length sets the number of intervals, so bounds must hold at least
            // results.Length + 1 entries.
            for (Int32 i = 0; i < results.Length; i++) {
                results[i] = IntegrateAverage(curve, marks, bounds[i], bounds[i + 1]);
            }
        } // public static void IntegrateIntervals(...)

        /// <summary>
        /// Вычисляет среднее значение функции на отрезке, разбивая его в точках отметок
        /// </summary>
        public static Double IntegrateAverage(IResponseCurve curve, Double[] marks, Double start, Double end) {
            // Only the three-point rule is used here, whatever other rules exist.
            Int32 order = 3; // Трехточечная формула

            Int32 firstMark = -1; // Первая отметка внутри отрезка

            Int32 lastMark = -1; // Последняя отметка внутри отрезка

            Double result = 0.0;

            // marks must be sorted ascending. Checking only the first and last mark is enough to
            // tell that no mark can fall strictly inside the segment.
            if (start >= marks[marks.Length - 1] || end <= marks[0]) { // Весь отрезок лежит вне отметок
                result = IntegrateSegment(curve, start, end, order);
            } else {
                for (Int32 i = 0; i < marks.Length; i++) { // Ищем первую отметку, которая больше начала
                    if (marks[i] > start) {
                        firstMark = i;

                        break;
                    }
                }

                for (Int32 i = marks.Length - 1; i >= 0; i--) { // Ищем последнюю отметку, которая меньше конца
                    if (marks[i] < end) {
                        lastMark = i;

                        break;
                    }
                }

                // Начинаем вычисления интеграла
                if (lastMark < firstMark) { // Внутри отрезка отметок нет
                    result = IntegrateSegment(curve, start, end, order);
                } else {
                    // The pieces are start→first inner mark, each pair of inner marks in turn, and
                    // last inner mark→end. Summing them gives the integral over the whole segment.
                    result = IntegrateSegment(curve, start, marks[firstMark], order);
                    result += IntegrateSegment(curve, marks[lastMark], end, order);

                    for (Int32 k = firstMark; k < lastMark; k++) {
                        result += IntegrateSegment(curve, marks[k], marks[k + 1], order);
                    }
                }
            }

            // The result is a mean, so a segment with start equal to end divides by zero.
            return result / (end - start);
        } // public static Double IntegrateAverage(...)

        /// <summary>
        /// Вычисляет интегралы (или средние значения) для каждого интервала по значениям,
        /// полученным пересчетом в узлах квадратурной формулы
        /// </summary>
        private static void ComputeIntegralsCore(IResampler resampler, Double[] marks, Double[] bounds, Boolean keepIntegrals, Double[] results) {
            // The node arrays are sized by this order and use only the three-point tables, so the
            // order and the tables must be changed together.
            Int32 order = 3; // Трехточечная формула

            Double left = bounds[0]; // Левая граница области

            Double right = bounds[bounds.Length - 1]; // Правая граница области

            Int32 pieceCount = 0; // Общее число участков интегрирования

            // Сначала определяем отметки, попадающие внутрь области
            Int32 markIndex = -1; // Первая отметка внутри области

            Int32 lastMark = -1; // Последняя отметка внутри области

            // This is the same quick check as for a single segment, applied to the whole region
            // from the first to the last bound. If it passes, each interval is one piece.
            if (left >= marks[marks.Length - 1] || right <= marks[0]) { // Вся область лежит вне отметок
                pieceCount = bounds.Length - 1;
            } else {
                for (Int32 h = 0; h < marks.Length; h++) { // Ищем первую отметку, которая больше левой границы
                    if (marks[h] > left) {
                        markIndex = h;

                        break;
                    }
                }

                for (Int32 i = marks.Length - 1; i >= 0; i--) { // Ищем последнюю отметку, которая меньше правой границы
                    if (marks[i] < right) {
                        lastMark = i;

                        break;
                    }
                }

                if (lastMark < markIndex) {
                    pieceCount = 1;
                } else {
                    // The number of split points inside the region is the count of inner marks
                    // plus one, so the subtraction of one below turns it into the number of extra
                    // pieces. Example: marks 0 and 1 both inside gives 2 + 1 = 3 points, so two
                    // more pieces than the bounds alone give.
                    pieceCount = 2 + (lastMark - markIndex); // Число точек внутри области
                }

                // Total pieces = (bounds.Length - 1) intervals plus one extra piece for every
                // inner mark. Example: bounds {0, 10, 20} with marks {5, 15} gives 2 - 1 + 1 + 2 =
                // 4.
                pieceCount = pieceCount - 1 + (bounds.Length - 1); // Число участков
            }

            // Узлы, в которых требуются значения
            Double[] nodes = new Double[pieceCount * order];

            Int32[] piecesPerInterval = new Int32[bounds.Length - 1]; // Число участков в каждом интервале

            Double[] pieceBounds = new Double[pieceCount + 1]; // Границы участков

            Int32 nodeCount = 0; // Число заполненных узлов

            pieceBounds[0] = bounds[0];

            // Each interval [bounds[n], bounds[n+1]] is split at every mark strictly inside it,
            // and three nodes are placed on each piece. Example: bounds {0, 10, 20}, marks {5, 15}
            // gives pieces 0–5, 5–10, 10–15, 15–20 and 12 nodes.
            for (Int32 n = 0; n < bounds.Length - 1; n++) {
                // markIndex is -1 when no mark lies inside the region, and it moves past
                // marks.Length once the marks are used up. Either way the interval is a single
                // piece. Marks are taken as ascending, and markIndex only moves forward across
                // intervals.
                if (markIndex == -1 || markIndex >= marks.Length || bounds[n + 1] <= marks[markIndex]) { // Отметок внутри интервала нет
                    for (Int32 o = 0; o < order; o++) {
                        nodes[nodeCount] = bounds[n] + GaussRuleTables.Nodes3[o] * (bounds[n + 1] - bounds[n]);
                        nodeCount++;
                    }

                    // Конец интервала
                    pieceBounds[nodeCount / order] = bounds[n + 1];

                    piecesPerInterval[n] = piecesPerInterval[n] + 1;
                } else {
                    for (Int32 p = 0; p < order; p++) { // Узлы до первой отметки
                        nodes[nodeCount] = bounds[n] + GaussRuleTables.Nodes3[p] * (marks[markIndex] - bounds[n]);
                        nodeCount++;
                    }

                    // Первая отметка
                    pieceBounds[nodeCount / order] = marks[markIndex];
                    piecesPerInterval[n]++;

                    // Добавляем узлы между отметками внутри интервала
                    while ((markIndex + 1) < marks.Length) { // Остались еще отметки?
                        // The test is strict, so a mark equal to the interval end does not split
                        // this interval. The next interval then uses it as its first mark check.
                        if (marks[markIndex + 1] < bounds[n + 1]) { // Отметка находится внутри интервала
                            for (Int32 q = 0; q < order; q++) {
                                nodes[nodeCount] = marks[markIndex] + GaussRuleTables.Nodes3[q] * (marks[markIndex + 1] - marks[markIndex]);
                                nodeCount++;
                            }

                            // Следующая отметка
                            pieceBounds[nodeCount / order] = marks[markIndex + 1];
                            piecesPerInterval[n] = piecesPerInterval[n] + 1;
                            markIndex = markIndex + 1; // Теперь проверяем следующую отметку
                        } else {
                            break; // Выходим из цикла
                        }
                    }

                    // Добавляем узлы до конца интервала
                    for (Int32 r = 0; r < order; r++) {
                        nodes[nodeCount] = marks[markIndex] + GaussRuleTables.Nodes3[r] * (bounds[n + 1] - marks[markIndex]);
                        nodeCount++;
                    }

                    // Теперь конец интервала
                    pieceBounds[nodeCount / order] = bounds[n + 1];
                    piecesPerInterval[n]++;

                    // The mark that closed the last inner piece belongs to this interval only, so
                    // the next interval starts its search at the following mark.
                    markIndex++; // Начинаем со следующей отметки
                }
            }

            // Every node is resampled in a single call, so the values array lines up with nodes
            // index for index. The loop below must walk the nodes in the same order they were
            // filled.
            Double[] values = resampler.Resample(nodes);

            nodeCount = 0;

            for (Int32 interval = 0; interval < bounds.Length - 1; interval++) { // Каждый интервал
                for (Int32 t = 0; t < piecesPerInterval[interval]; t++) {
                    Double sum = 0.0;

                    for (Int32 v = 0; v < order; v++) {
                        sum = sum + GaussRuleTables.Weights3[v] * values[nodeCount];
                        nodeCount = nodeCount + 1;
                    } // for (Int32 v = 0; v < order; v++)

                    // results is added to, not assigned, so the caller must pass it in filled with
                    // zeros. The piece length comes from the bounds on either side of the three
                    // nodes just read. Example: nodeCount = 6 gives pieceBounds[2] -
                    // pieceBounds[1].
                    results[interval] = results[interval] + sum * (pieceBounds[nodeCount / order] - pieceBounds[(nodeCount - order) / order]);
                } // for (Int32 t = 0; t < piecesPerInterval[interval]; t++)

                // Division by the interval length gives the mean. An interval of zero width
                // divides by zero and yields NaN or infinity.
                if (!keepIntegrals) {
                    results[interval] = results[interval] / (bounds[interval + 1] - bounds[interval]);
                }
            } // for (Int32 interval = 0; interval < bounds.Length - 1; interval++)
        } // private static void ComputeIntegralsCore(...)

        /// <summary>
        /// Вычисляет среднее значение на каждом интервале
        /// </summary>
        public static void ComputeMeans(IResampler resampler, Double[] marks, Double[] bounds, Double[] results) {
            // false here divides each integral by its interval length, so results hold means.
            ComputeIntegralsCore(resampler, marks, bounds, false, results);
        } // public void ComputeMeans(...)

        /// <summary>
        /// Вычисляет интеграл на каждом интервале без деления на его длину
        /// </summary>
        public static void ComputeIntegrals(IResampler resampler, Double[] marks, Double[] bounds, Double[] results) {
            // true here keeps the raw integrals, so results are not divided by interval length.
            ComputeIntegralsCore(resampler, marks, bounds, true, results);
        } // public void ComputeIntegrals(...)
    }

    /// <summary>
    /// Квадратурная формула Гаусса с 8 узлами на отрезке
    /// </summary>
    public class GaussLegendre8Rule : ICoefficientSet {
        /// <summary>
        /// Узлы интегрирования на единичном отрезке
        /// </summary>
        private static readonly Double[] nodes = new Double[8] {
            0.019855071751232023, 0.10166676129318652, 0.2372337950418355, 0.408282678752175, 
            0.5917173212478251, 0.7627662049581645, 0.8983332387068135, 0.980144928248768
        };

        /// <summary>
        /// Весовые коэффициенты квадратурной формулы
        /// </summary>
        private static readonly Double[] weights = new Double[8] {
            0.050614268145188, 0.111190517226687, 0.1568533229389435, 0.181341891689181,
            0.181341891689181, 0.1568533229389435, 0.111190517226687, 0.050614268145188
        };


        /// <summary>
        /// Число квадратурных точек
        /// </summary>
        public Int32 Order {
            // The node and weight arrays have the same length, and each node pairs with the weight
            // at the same index.
            get {
                return nodes.Length;
            }
        }

        /// <summary>
        /// Квадратурные узлы на отрезке
        /// </summary>
        public Double[] Nodes {
            get {
                // This returns the stored static array, so every caller shares it.
                return nodes;
            }
        }

        /// <summary>
        /// Весовые коэффициенты
        /// </summary>
        public Double[] Weights {
            get {
                return weights;
            }
        }
    }


    /// <summary>
    /// Квадратурная формула Гаусса с 6 узлами на отрезке
    /// </summary>
    public class GaussLegendre6Rule : ICoefficientSet {
        /// <summary>
        /// Узлы интегрирования на единичном отрезке
        /// </summary>
        private static readonly Double[] nodes = new Double[6] {
            0.03376524, 0.16939531, 0.38069041, 0.6193095900000001, 0.83060469, 0.96623476
        };
            
        /// <summary>
        /// Весовые коэффициенты квадратурной формулы
        /// </summary>
        private static readonly Double[] weights = new Double[6] {
            0.08566225, 0.18038079, 0.23395697, 0.23395697, 0.18038079, 0.08566225
        };


        /// <summary>
        /// Число квадратурных точек
        /// </summary>
        public Int32 Order {
            get {
                return nodes.Length;
            }
        }

        /// <summary>
        /// Квадратурные узлы на отрезке
        /// </summary>
        public Double[] Nodes {
            get {
                return nodes;
            }
        }

        /// <summary>
        /// Весовые коэффициенты
        /// </summary>
        public Double[] Weights {
            get {
                return weights;
            }
        }
    }

    /// <summary>
    /// Квадратурная формула Гаусса с 5 узлами на отрезке
    /// </summary>
    public class GaussLegendre5Rule : ICoefficientSet {
        /// <summary>
        /// Узлы интегрирования на единичном отрезке
        /// </summary>
        private static readonly Double[] nodes = new Double[5] {
            0.04691008, 0.23076534, 0.5, 0.76923466, 0.95308992
        };

        /// <summary>
        /// Весовые коэффициенты квадратурной формулы
        /// </summary>
        private static readonly Double[] weights = new Double[5] {
            0.11846344, 0.23931434, 0.28444444, 0.23931434, 0.11846344
        };
            


        /// <summary>
        /// Число квадратурных точек
        /// </summary>
        public Int32 Order {
            get {
                return nodes.Length;
            }
        }

        /// <summary>
        /// Квадратурные узлы на отрезке
        /// </summary>
        public Double[] Nodes {
            get {
                return nodes;
            }
        }

        /// <summary>
        /// Весовые коэффициенты
        /// </summary>
        public Double[] Weights {
            get {
                return weights;
            }
        }
    }

    /// <summary>
    /// Квадратурная формула Гаусса с 4 узлами на отрезке
    /// </summary>
    public class GaussLegendre4Rule : ICoefficientSet {
        #region Наборы узлов Гаусса и весов для них

        /// <summary>
        /// Узлы интегрирования на единичном отрезке
        /// </summary>
        private static readonly Double[] nodes = new Double[4] {
            0.06943184, 0.33000948, 0.66999052, 0.93056816
        };

        /// <summary>
        /// Весовые коэффициенты квадратурной формулы
        /// </summary>
        private static readonly Double[] weights = new Double[4] {
            0.17392742, 0.32607258, 0.32607258, 0.17392742
        };

        #endregion

        #region Свойства формулы

        /// <summary>
        /// Число квадратурных точек
        /// </summary>
        public Int32 Order {
            get {
                return nodes.Length;
            }
        }

        /// <summary>
        /// Квадратурные узлы на отрезке
        /// </summary>
        public Double[] Nodes {
            get {
                return nodes;
            }
        }

        /// <summary>
        /// Весовые коэффициенты
        /// </summary>
        public Double[] Weights {
            get {
                return weights;
            }
        }

        #endregion
    }

    /// <summary>
    /// Квадратурная формула Гаусса с 3 узлами на отрезке
    /// </summary>
    public class GaussLegendre3Rule : ICoefficientSet {
        #region Наборы узлов Гаусса и весов для них

        /// <summary>
        /// Узлы интегрирования на единичном отрезке
        /// </summary>
        private static readonly Double[] nodes = new Double[3] {
            0.11270166, 0.5, 0.88729834
        };

        /// <summary>
        /// Весовые коэффициенты квадратурной формулы
        /// </summary>
        private static readonly Double[] weights = new Double[3] {
            0.2777777777777778, 0.4444444444444444, 0.2777777777777778
        };

        #endregion

        #region Свойства формулы

        /// <summary>
        /// Число квадратурных точек
        /// </summary>
        public Int32 Order {
            get {
                return nodes.Length;
            }
        }

        /// <summary>
        /// Квадратурные узлы на отрезке
        /// </summary>
        public Double[] Nodes {
            get {
                return nodes;
            }
        }

        /// <summary>
        /// Весовые коэффициенты
        /// </summary>
        public Double[] Weights {
            get {
                return weights;
            }
        }

        #endregion
    }


    // Класс, описывающий параметры для интегрирования
    internal class GaussRuleTables {
        #region Наборы формул

        /// <summary>
        /// Узлы трехточечной формулы
        /// </summary>
        public static Double[] Nodes3 {
            get {
                return rule3.Nodes;
            }
        }

        /// <summary>
        /// Веса трехточечной формулы
        /// </summary>
        public static Double[] Weights3 {
            get {
                return rule3.Weights;
            }
        }

        /// <summary>
        /// Узлы четырехточечной формулы
        /// </summary>
        public static Double[] Nodes4 {
            get {
                return rule4.Nodes;
            }
        }

        /// <summary>
        /// Веса четырехточечной формулы
        /// </summary>
        public static Double[] Weights4 {
            get {
                return rule4.Weights;
            }
        }

        /// <summary>
        /// Узлы пятиточечной формулы
        /// </summary>
        public static Double[] Nodes5 {
            get {
                return rule5.Nodes;
            }
        }

        /// <summary>
        /// Веса пятиточечной формулы
        /// </summary>
        public static Double[] Weights5 {
            get {
                return rule5.Weights;
            }
        }

        /// <summary>
        /// Узлы шеститочечной формулы
        /// </summary>
        public static Double[] Nodes6 {
            get {
                return rule6.Nodes;
            }
        }

        /// <summary>
        /// Веса шеститочечной формулы
        /// </summary>
        public static Double[] Weights6 {
            get {
                return rule6.Weights;
            }
        }

        /// <summary>
        /// Узлы восьмиточечной формулы
        /// </summary>
        public static Double[] Nodes8 {
            get {
                return rule8.Nodes;
            }
        }

        /// <summary>
        /// Веса восьмиточечной формулы
        /// </summary>
        public static Double[] Weights8 {
            get {
                return rule8.Weights;
            }
        }

        #endregion

        #region Формулы Гаусса

        /// <summary>
        /// The rules are built once and shared. Callers get the arrays themselves, so writing into
        /// them changes every later integration.
        /// </summary>
        private static readonly GaussLegendre3Rule rule3 = new GaussLegendre3Rule();

        private static readonly GaussLegendre4Rule rule4 = new GaussLegendre4Rule();

        private static readonly GaussLegendre5Rule rule5 = new GaussLegendre5Rule();

        private static readonly GaussLegendre6Rule rule6 = new GaussLegendre6Rule();

        private static readonly GaussLegendre8Rule rule8 = new GaussLegendre8Rule();

        #endregion
    } // internal class GaussRuleTables

    /// <summary>
    /// Отображение системы координат: оси X, Y и Z рисуются красным, зеленым и синим цветом
    /// </summary>
    public class ColoredBox: CoordinateFrame, IDataSink, IVisible, IPlotRenderer {
        #region Конструктор

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public ColoredBox() {
        } // public ColoredBox()

        #endregion

        #region Метод из интерфейса

        /// <summary>
        /// Прорисовка осей
        /// </summary>
        public void RenderPlot(IPlotCanvas canvas, IPlotContext context) {
            // Only components 0 and 2 are passed to the canvas, so the axes are drawn projected
            // onto the X–Z plane.
            canvas.DrawLine(new ColorValue(Color.Red), Origin[0], Origin[2], AxisX[0], AxisX[2]);
            canvas.DrawLine(new ColorValue(Color.Green), Origin[0], Origin[2], AxisY[0], AxisY[2]);
            canvas.DrawLine(new ColorValue(Color.Blue), Origin[0], Origin[2], AxisZ[0], AxisZ[2]);
        } // public void RenderPlot(...)

        #endregion
    } // public class ColoredBox

    /// <summary>
    /// Отображение отрезка линией заданного цвета
    /// </summary>
    public class LineSegment: Segment, IDataSink, IVisible, IPlotRenderer {
        #region Конструкторы и поля

        /// <summary>
        /// Конструктор по одному параметру
        /// </summary>
        public LineSegment(Double length) : base(length) {
        } // public LineSegment(Double length)

        /// <summary>
        /// Конструктор по двум концам отрезка
        /// </summary>
        public LineSegment(Point3 start, Point3 end) : base(start, end) {
        } // public LineSegment(Point3 start, Point3 end)

        #endregion

        #region Свойства

        /// <summary>
        /// Задает и возвращает цвет отображения
        /// </summary>
        public ColorValue Brush {
            get {
                return brush;
            }

            set {
                brush = value;
            }
        }
        ColorValue brush = new ColorValue(Color.Black);

        #endregion

        #region Метод из интерфейса

        /// <summary>
        /// Прорисовка отрезка
        /// </summary>
        public void RenderPlot(IPlotCanvas canvas, IPlotContext context) {
            // The two ends are drawn in the same X–Z projection as the other shapes.
            canvas.DrawLine(brush, Endpoints[0][0], Endpoints[0][2], Endpoints[1][0], Endpoints[1][2]);
        } // public void RenderPlot(IPlotCanvas canvas, IPlotContext context)

        #endregion
    } // public class LineSegment

    /// <summary>
    /// Отображение замкнутой ломаной, заданной массивом точек
    /// </summary>
    public class PolygonOutline : DataSeries, IDataSink, IVisible, IPlotRenderer {
        #region Конструкторы и свойства

        /// <summary>
        /// Пустой конструктор: недоступен, так как для создания нужно знать число точек
        /// </summary>
        private PolygonOutline() {
        } // private PolygonOutline()

        /// <summary>
        /// Конструктор по числу точек
        /// </summary>
        public PolygonOutline(Int32 pointCount) : base(pointCount) {
            // The array has pointCount entries, which stay unset until they are filled in.
            Points = new Point3[pointCount];
        } // public PolygonOutline(Int32 pointCount)

        /// <summary>
        /// Перо, которым рисуется линия на экране
        /// </summary>
        public Pen Pen {
            get {
                return pen;
            }

            set {
                pen = value;
            }
        }
        /// <summary>
        /// The default pen is created once per outline and can be replaced through Pen.
        /// </summary>
        Pen pen = new Pen(Color.Black);

        #endregion

        #region Методы интерфейса

        /// <summary>
        /// Прорисовка замкнутой ломаной
        /// </summary>
        public void RenderPlot(IPlotCanvas canvas, IPlotContext context) {
            // The points are refreshed before drawing, so the outline follows the current data.
            UpdatePoints();

            Int32 count = Points.Length;

            for (Int32 d = 0; d < count; d++) {
                // The index wraps around, so for d = 0 the line joins the first point to the last
                // and the outline closes. Example: with count = 4 and d = 0, previous = 3. With no
                // points the loop does not run.
                Int32 previous = (count + d - 1) % count;

                canvas.DrawLine(pen, Points[d][0], Points[d][2], Points[previous][0], Points[previous][2]);
            } // for (Int32 d = 0; d < count; d++)
        } // public void RenderPlot(IPlotCanvas canvas, IPlotContext context)
        
        #endregion
    } // public class PolygonOutline

    /// <summary>
    /// Отображение окружности: контур и радиальные линии либо засечки
    /// </summary>
    public class ContourLines : CircleShape, IDataSink, IVisible, IPlotRenderer {
        #region Конструкторы и свойства

        /// <summary>
        /// Пустой конструктор: недоступен, так как для создания нужно знать число точек
        /// </summary>
        private ContourLines() {
        } // private ContourLines()

        /// <summary>
        /// Конструктор по радиусу и числу точек
        /// </summary>
        public ContourLines(Double radius, Int32 pointCount) : base(radius, pointCount) {
        } // public ContourLines(Double radius, Int32 pointCount)

        /// <summary>
        /// Конструктор с дополнительными параметрами
        /// </summary>
        public ContourLines(Double radius, Int32 pointCount, Int32 rayCount, Boolean filled) : base(radius, pointCount, rayCount, filled) {
        } // public ContourLines(Double radius, Int32 pointCount, Int32 rayCount, Boolean filled)

        /// <summary>
        /// Конструктор с дополнительными параметрами
        /// </summary>
        public ContourLines(Double radius, Int32 pointCount, Boolean flag, Double startValue, Double endValue, Int32 rayCount)
            : base(radius, pointCount, flag, startValue, endValue, rayCount) {
        } // public ContourLines(Double radius, Int32 pointCount, Boolean flag, ...)

        /// <summary>
        /// Цвет, которым рисуются линии на экране
        /// </summary>
        public ColorValue Brush {
            get {
                return brush;
            }

            set {
                brush = value;
            }
        }
        ColorValue brush = new ColorValue(Color.Black);

        #endregion

        #region Метод интерфейса

        /// <summary>
        /// Прорисовка контура и радиальных линий
        /// </summary>
        public void RenderPlot(IPlotCanvas canvas, IPlotContext context) {
            // This links points one by one without closing. Closing is done separately and only
            // when the contour is not open.
            for (Int32 a = 0; a < SegmentCount - 1; a++) { // Строим контур
                canvas.DrawLine(brush, Vertices[a][0], Vertices[a][2], Vertices[a + 1][0], Vertices[a + 1][2]);
            } // for (Int32 a = 0; a < SegmentCount - 1; a++)

            if (!IsArc) { // Замыкаем контур
                canvas.DrawLine(brush, Vertices[SegmentCount - 1][0], Vertices[SegmentCount - 1][2], Vertices[0][0], Vertices[0][2]);
            } // if (!IsArc)

            if (MarkerCount > 0) { // Радиальные линии
                for (Int32 b = 0; b < MarkerCount; b++) {
                    // Filled draws full lines from the centre. Otherwise a short tick is drawn
                    // across the circle at each ray point.
                    if (Filled) { // Линия от центра до точки
                        canvas.DrawLine(brush, Center[0], Center[2], Markers[b][0], Markers[b][2]);
                    } else { // Засечка около точки
                        Point3 offset = Markers[b] - Center;

                        // The tick runs from 95 % to 105 % of the centre-to-point vector. Example:
                        // with radius 10 it spans 9.5 to 10.5 from the centre.
                        Point3 inner = Center + (offset * 0.95);

                        Point3 outer = Center + (offset * 1.05);

                        canvas.DrawLine(brush, inner[0], inner[2], outer[0], outer[2]);
                    } // else
                } // for (Int32 b = 0; b < MarkerCount; b++)
            } // if (MarkerCount > 0)
        } // public void RenderPlot(IPlotCanvas canvas, IPlotContext context)
        
        #endregion
    } // public class ContourLines

    /// <summary>
    /// Отображение сетки значений линиями
    /// </summary>
    public class GridLines : ValueGrid, IDataSink, IVisible, IPlotRenderer {
        #region Конструкторы и свойства

        /// <summary>
        /// Пустой конструктор: недоступен, так как для создания нужно знать размеры сетки
        /// </summary>
        private GridLines() {
        } // private GridLines()

        /// <summary>
        /// Конструктор по размерам сетки
        /// </summary>
        public GridLines(Int32 rows, Int32 columns) : base(rows, columns) {
        } // public GridLines(Int32 rows, Int32 columns)

        /// <summary>
        /// Строить ли линии, соединяющие соседние узлы по второму индексу
        /// </summary>
        public Boolean ShowColumnLines {
            get {
                return showColumnLines;
            }

            set {
                showColumnLines = value;
            }
        }
        Boolean showColumnLines = true;

        /// <summary>
        /// Строить ли линии, соединяющие соседние узлы по первому индексу
        /// </summary>
        public Boolean ShowRowLines {
            get {
                return showRowLines;
            }

            set {
                showRowLines = value;
            }
        }
        Boolean showRowLines = true;

        /// <summary>
        /// Цвет, которым рисуются линии на экране
        /// </summary>
        public ColorValue Brush {
            get {
                return brush;
            }

            set {
                brush = value;
            }
        }
        ColorValue brush = new ColorValue(Color.Black);

        #endregion

        #region Метод интерфейса

        /// <summary>
        /// Прорисовка сетки
        /// </summary>
        public void RenderPlot(IPlotCanvas canvas, IPlotContext context) {
            // The vectors are refreshed before drawing, so the grid follows the current values.
            UpdateVectors();

            Int32 rows = Values.GetLength(0);

            Int32 columns = Values.GetLength(1);

            if (showColumnLines) { // Линии по второму индексу
                for (Int32 g = 0; g < rows; g++) {
                    // h starts at 1, so i is always h - 1 and each row is drawn as an open chain.
                    // The last column is not joined back to the first.
                    for (Int32 h = 1; h < columns; h++) {
                        Int32 i = (columns + h - 1) % columns;

                        canvas.DrawLine(brush, Points[g, h][0], Points[g, h][2], Points[g, i][0], Points[g, i][2]);
                        
                    }
                }
            }

            // The wrapped index joins row 0 to the last row, so along the first index the grid
            // closes into a ring.
            if (showRowLines) { // Линии по первому индексу, с замыканием последней строки на первую
                for (Int32 j = 0; j < rows; j++) {
                    for (Int32 k = 0; k < columns; k++) {
                        // Example: with rows = 5 and j = 0, l = 4.
                        Int32 l = (rows + j - 1) % rows;

                        canvas.DrawLine(brush, Points[j, k][0], Points[j, k][2], Points[l, k][0], Points[l, k][2]);
                    } // for (Int32 k = 0; k < columns; k++)
                } // for (Int32 j = 0; j < rows; j++)

            } // if (showRowLines)
        } // public void RenderPlot(IPlotCanvas canvas, IPlotContext context)
        
        #endregion
    } // public class GridLines

    /// <summary>
    /// Отображение параллелепипеда в виде каркаса из 12 ребер
    /// </summary>
    public class CubeWireframe : Box, IDataSink, IVisible, IPlotRenderer {
        #region Конструкторы и свойства

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public CubeWireframe() {
        } // public CubeWireframe()

        /// <summary>
        /// Конструктор по трем размерам
        /// </summary>
        public CubeWireframe(Double width, Double height, Double depth) : base(width, height, depth) {
        } // public CubeWireframe(Double width, Double height, Double depth)

        /// <summary>
        /// Конструктор по вершинам
        /// </summary>
        public CubeWireframe(Point3[] corners) : base(corners) {
        } // public CubeWireframe(Point3[] corners)

        /// <summary>
        /// Цвет, которым рисуются линии на экране
        /// </summary>
        public ColorValue Brush {
            get {
                return brush;
            }

            set {
                brush = value;
            }
        }
        ColorValue brush = new ColorValue(Color.Black);

        #endregion

        #region Метод из интерфейса

        /// <summary>
        /// Прорисовка ребер
        /// </summary>
        public void RenderPlot(IPlotCanvas canvas, IPlotContext context) {
            // Верх
            canvas.DrawLine(brush, Corners[0][0], Corners[0][2], Corners[1][0], Corners[1][2]);

            canvas.DrawLine(brush, Corners[1][0], Corners[1][2], Corners[2][0], Corners[2][2]);

            canvas.DrawLine(brush, Corners[2][0], Corners[2][2], Corners[3][0], Corners[3][2]);

            canvas.DrawLine(brush, Corners[3][0], Corners[3][2], Corners[0][0], Corners[0][2]);

            // Низ
            canvas.DrawLine(brush, Corners[4][0], Corners[4][2], Corners[5][0], Corners[5][2]);

            canvas.DrawLine(brush, Corners[5][0], Corners[5][2], Corners[6][0], Corners[6][2]);

            canvas.DrawLine(brush, Corners[6][0], Corners[6][2], Corners[7][0], Corners[7][2]);

            canvas.DrawLine(brush, Corners[7][0], Corners[7][2], Corners[4][0], Corners[4][2]);

            // Бока
            canvas.DrawLine(brush, Corners[0][0], Corners[0][2], Corners[4][0], Corners[4][2]);

            canvas.DrawLine(brush, Corners[1][0], Corners[1][2], Corners[5][0], Corners[5][2]);

            canvas.DrawLine(brush, Corners[2][0], Corners[2][2], Corners[6][0], Corners[6][2]);

            canvas.DrawLine(brush, Corners[3][0], Corners[3][2], Corners[7][0], Corners[7][2]);
        } // public void RenderPlot(IPlotCanvas canvas, IPlotContext context)
        
        #endregion
    } // public class CubeWireframe
} // namespace Acoustics
