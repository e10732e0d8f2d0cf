/*
 * Plain mutable holder for two double pairs, ax/ay and grx/gry.
 */
namespace melvania.processing.mflib.work {
    public class LNPoint {
        public double ax, ay;
        public double grx, gry;
    }
}
