/*
 * Builds a laser-projected menu of three icons labelled Yes, No and Retry, each drawn as a polygon
 * path within a 700-unit square, anchored at a given origin and hidden when created.
 */
namespace Obratec.Application.LaserEdge.LaserMount
{
    /// <summary>
    /// Menu Buttons on the Lasers' workspace
    /// </summary>
    public class LaserMenu : Obratec.CoreLaser.Projection.Projection2D.Controls.Menu2D
    {
        public LaserMenu(Obratec.Coordinates.ICoord2D origin)
        {
            // Each icon vertex is given in unit-square terms and multiplied by this value, so
            // (.25, 1) becomes (175, 700) and (1, 0) becomes (700, 0); changing it resizes all
            // three icons together.
            double side_dimension = 700;
            Obratec.Coordinates.IPolygon2D yes, no, retry;

            // The path runs from (0, .66) up to (.25, 1) and then down to (1, 0). It retraces the
            // same points back to (0, .66), so the outline ends where it began without drawing a
            // segment that closes the shape.
            yes = new Obratec.CoreLaser.Projection.Projection2D.Polygon2D(new Obratec.Coordinates.ICoord2D[]{
                    (Obratec.Coordinates.ICoord2D)(new Obratec.Coordinates.Coord2D(0   , .66)*side_dimension),
                    (Obratec.Coordinates.ICoord2D)(new Obratec.Coordinates.Coord2D(.25, 1)  *side_dimension),
                    (Obratec.Coordinates.ICoord2D)(new Obratec.Coordinates.Coord2D(.5 , .66)*side_dimension),
                    (Obratec.Coordinates.ICoord2D)(new Obratec.Coordinates.Coord2D(.75, .33)*side_dimension),
                    (Obratec.Coordinates.ICoord2D)(new Obratec.Coordinates.Coord2D(1  , 0)  *side_dimension),
                    (Obratec.Coordinates.ICoord2D)(new Obratec.Coordinates.Coord2D(.75, .33)*side_dimension),
                    (Obratec.Coordinates.ICoord2D)(new Obratec.Coordinates.Coord2D(.5 , .66)*side_dimension),
                    (Obratec.Coordinates.ICoord2D)(new Obratec.Coordinates.Coord2D(.25, 1)  *side_dimension),
                    (Obratec.Coordinates.ICoord2D)(new Obratec.Coordinates.Coord2D(0   , .66)*side_dimension),});

            // Four strokes go from the centre (.5, .5) out to each corner and back to the centre,
            // giving two crossing diagonals that start and end at the centre.
            no = new Obratec.CoreLaser.Projection.Projection2D.Polygon2D(new Obratec.Coordinates.ICoord2D[]{
                    (Obratec.Coordinates.ICoord2D)(new Obratec.Coordinates.Coord2D(.5, .5)*side_dimension),
                    (Obratec.Coordinates.ICoord2D)(new Obratec.Coordinates.Coord2D(0 , 1)*side_dimension),
                    (Obratec.Coordinates.ICoord2D)(new Obratec.Coordinates.Coord2D(.5, .5)*side_dimension),
                    (Obratec.Coordinates.ICoord2D)(new Obratec.Coordinates.Coord2D(0 , 0)*side_dimension),
                    (Obratec.Coordinates.ICoord2D)(new Obratec.Coordinates.Coord2D(.5, .5)*side_dimension),
                    (Obratec.Coordinates.ICoord2D)(new Obratec.Coordinates.Coord2D(1 , 1)*side_dimension),
                    (Obratec.Coordinates.ICoord2D)(new Obratec.Coordinates.Coord2D(.5, .5)*side_dimension),
                    (Obratec.Coordinates.ICoord2D)(new Obratec.Coordinates.Coord2D(1 , 0)*side_dimension),
                    (Obratec.Coordinates.ICoord2D)(new Obratec.Coordinates.Coord2D(.5, .5)*side_dimension),});

            // Eight points lie around the square's edges at the midpoints and near the corners,
            // and the first point is repeated last so the ring closes.
            retry = new Obratec.CoreLaser.Projection.Projection2D.Polygon2D(new Obratec.Coordinates.ICoord2D[]{
                    (Obratec.Coordinates.ICoord2D)(new Obratec.Coordinates.Coord2D(   0, .5)*side_dimension),
                    (Obratec.Coordinates.ICoord2D)(new Obratec.Coordinates.Coord2D(.15, .85)*side_dimension),
                    (Obratec.Coordinates.ICoord2D)(new Obratec.Coordinates.Coord2D(  .5,  1)*side_dimension),
                    (Obratec.Coordinates.ICoord2D)(new Obratec.Coordinates.Coord2D(.85, .85)*side_dimension),
                    (Obratec.Coordinates.ICoord2D)(new Obratec.Coordinates.Coord2D(1   , .5)*side_dimension),
                    (Obratec.Coordinates.ICoord2D)(new Obratec.Coordinates.Coord2D(.85, .15)*side_dimension),
                    (Obratec.Coordinates.ICoord2D)(new Obratec.Coordinates.Coord2D(  .5,  0)*side_dimension),
                    (Obratec.Coordinates.ICoord2D)(new Obratec.Coordinates.Coord2D(.15, .15)*side_dimension),
                    (Obratec.Coordinates.ICoord2D)(new Obratec.Coordinates.Coord2D(   0, .5)*side_dimension),});

            // The menu's origin is a new Coord2D built from the caller's coordinate.
            this.Origin = new Obratec.Coordinates.Coord2D(origin);

            // Icons are added in the order Yes, No, Retry, each with its label string and polygon.
            this.Add(new Obratec.CoreLaser.Projection.Projection2D.Controls.Icon2D("Yes", yes));
            this.Add(new Obratec.CoreLaser.Projection.Projection2D.Controls.Icon2D("No", no));
            this.Add(new Obratec.CoreLaser.Projection.Projection2D.Controls.Icon2D("Retry", retry));

            // The menu starts with Displaying set to false, so it is not shown when created.
            this.Displaying = false;
        }
    }
}
