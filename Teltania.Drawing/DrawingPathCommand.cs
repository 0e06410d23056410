/*
 * Internal int codes for path-building steps, numbered explicitly from zero to six.
 */
namespace Teltania.Drawing
{
    enum DrawingPathCommand : int
    {
        NewFigure = 0,
        NewFigureAndCloseLast = 1,
        MoveTo = 2,
        LineTo = 3,
        ArcTo = 4,
        CurveTo = 5,
        QuadraticTo = 6
    }

}
