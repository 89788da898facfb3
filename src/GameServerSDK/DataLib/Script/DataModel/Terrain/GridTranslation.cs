/*
 * Maps between a row-major fine grid and a coarser grid in which each unit covers a fixed
 * rectangle of fine cells, such as cells to tiles or cells to blocks. The constructor checks that
 * the fine size divides evenly and derives the coarse size. The instance methods convert one
 * index, or a sequence of indices, in either direction. The static cross-translation methods join
 * two instances over the same fine grid: they go coarse to fine through one and fine to coarse
 * through the other. Sequence results are lazy and run only when enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talrora.DataModel.Terrain {

    public class GridTranslation {

        private readonly int fineWidth;
        private readonly int fineHeight;
        private readonly int coarseWidth;
        private readonly int coarseHeight;
        private readonly int fineUnitsPerCoarseUnitHorizontal;
        private readonly int fineUnitsPerCoarseUnitVertical;

        public GridTranslation(
                int fineWidth,
                int fineHeight,
                int fineUnitsPerCoarseUnitHorizontal,
                int fineUnitsPerCoarseUnitVertical) {
            // A zero ratio makes this modulo throw DivideByZeroException first. Otherwise, any
            // remainder means the coarse units would not cover the fine width exactly.
            if (fineWidth % fineUnitsPerCoarseUnitHorizontal != 0) {
                throw new ArgumentException(
                    string.Format("Specified fine width ({0}) must be an even " +
                                    "multiple of coarse width ({1})",
                    fineWidth,
                    fineUnitsPerCoarseUnitHorizontal),
                    "fineWidth");
            }

            if (fineHeight % fineUnitsPerCoarseUnitVertical != 0) {
                throw new System.ArgumentException(
                    string.Format("Specified fine height ({0}) must be an even multiple of coarse height " +
                                  "({1})",
                    fineHeight,
                    fineUnitsPerCoarseUnitVertical),
                    "fineHeight");
            }

            this.fineWidth = fineWidth;
            this.fineHeight = fineHeight;
            // Coarse size in units: a fine width of 8 with 2 fine cells per unit gives a coarse
            // width of 4.
            this.coarseWidth = fineWidth / fineUnitsPerCoarseUnitHorizontal;
            this.coarseHeight = fineHeight / fineUnitsPerCoarseUnitVertical;
            this.fineUnitsPerCoarseUnitHorizontal = fineUnitsPerCoarseUnitHorizontal;
            this.fineUnitsPerCoarseUnitVertical = fineUnitsPerCoarseUnitVertical;
        }

        public int FineWidth {
            get { return this.fineWidth; }
        }
        public int FineHeight {
            get { return this.fineHeight; }
        }
        public int CoarseWidth {
            get { return this.coarseWidth; }
        }
        public int CoarseHeight {
            get { return this.coarseHeight; }
        }
        public int FineUnitsPerCoarseUnitHorizontal {
            get { return this.fineUnitsPerCoarseUnitHorizontal; }
        }
        public int FineUnitsPerCoarseUnitVertical {
            get { return this.fineUnitsPerCoarseUnitVertical; }
        }

        public static int CrossTranslateRootCoarseIndex(
                int fromIndex,
                GridTranslation fromTranslation,
                GridTranslation toTranslation) {
            // Only fine widths are compared, because both sides index fine cells as row *
            // FineWidth + column and the round trip depends only on that.
            if (fromTranslation.FineWidth != toTranslation.FineWidth) {
                throw new ArgumentException("Translations do not share a common fine width");
            }

            // Takes the top-left fine cell of the source unit and returns the target unit that
            // holds it. With cells 8 wide, source 2x2 unit 5 has root cell 18, which a 4x4 target
            // maps to unit 0.
            return toTranslation.FineIndexToCoarseIndex(
                fromTranslation.CoarseIndexToRootFineIndex(fromIndex));
        }

        public static IEnumerable<int> CrossTranslateRootCoarseIndices(
                IEnumerable<int> fromIndices,
                GridTranslation fromTranslation,
                GridTranslation toTranslation) {
            if (fromTranslation.FineWidth != toTranslation.FineWidth) {
                throw new ArgumentException("Translations do not share a common fine width");
            }

            return toTranslation.FineIndicesToCoarseIndices(
                fromTranslation.CoarseIndicesToRootFineIndices(fromIndices));
        }

        public static IEnumerable<int> CrossTranslateCoarseIndex(
                int fromIndex,
                GridTranslation fromTranslation,
                GridTranslation toTranslation) {
            if (fromTranslation.FineWidth != toTranslation.FineWidth) {
                throw new ArgumentException("Translations do not share a common fine width");
            }

            // Unlike the root variant, this maps every fine cell of the source unit, so a large
            // unit yields each smaller unit it covers, each once.
            return toTranslation.FineIndicesToCoarseIndices(
                fromTranslation.CoarseIndexToFineIndices(fromIndex));
        }

        public static IEnumerable<int> CrossTranslateCoarseIndices(
                IEnumerable<int> fromIndices,
                GridTranslation fromTranslation,
                GridTranslation toTranslation) {
            if (fromTranslation.FineWidth != toTranslation.FineWidth) {
                throw new ArgumentException("Translations do not share a common fine width");
            }

            return toTranslation.FineIndicesToCoarseIndices(
                fromTranslation.CoarseIndicesToFineIndices(fromIndices));
        }

        /// <summary>
        /// The fine row divided by the vertical ratio gives the coarse row, and the fine column
        /// divided by the horizontal ratio gives the coarse column. With fine width 8 and ratio
        /// 2x2, index 19 is row 2, column 3, which gives coarse 1 * 4 + 1 = 5.
        /// </summary>
        public int FineIndexToCoarseIndex(int fineIndex) {
            return (fineIndex / this.fineWidth / this.fineUnitsPerCoarseUnitVertical) * this.coarseWidth +
                    (fineIndex % this.fineWidth) / this.fineUnitsPerCoarseUnitHorizontal;
        }

        /// <summary>
        /// Inverse of the above, for the top-left cell only: coarse 5 in the same grid is row 1,
        /// column 1, so 1 * 2 * 8 + 1 * 2 = 18.
        /// </summary>
        public int CoarseIndexToRootFineIndex(int coarseIndex) {
            return (coarseIndex / this.coarseWidth) * this.fineUnitsPerCoarseUnitVertical * this.fineWidth +
                    (coarseIndex % this.coarseWidth) * this.fineUnitsPerCoarseUnitHorizontal;
        }

        /// <summary>
        /// Yields the unit's cells row by row from its root, adding a full fine row per vertical
        /// step; coarse 5 gives 18, 19, 26, 27.
        /// </summary>
        public IEnumerable<int> CoarseIndexToFineIndices(int coarseIndex) {
            int rootFineIndex = CoarseIndexToRootFineIndex(coarseIndex);
            for (var row = 0; row < this.fineUnitsPerCoarseUnitVertical; row++) {
                for (var column = 0; column < this.fineUnitsPerCoarseUnitHorizontal; column++) {
                    yield return rootFineIndex + (row * this.fineWidth) + column;
                }
            }
        }

        public IEnumerable<int> FineIndicesToCoarseIndices(IEnumerable<int> fineIndices) {
            // Several fine cells share one unit, so Distinct keeps each coarse index once.
            return fineIndices.Select(FineIndexToCoarseIndex).Distinct();
        }

        public IEnumerable<int> CoarseIndicesToRootFineIndices(IEnumerable<int> coarseIndices) {
            return coarseIndices.Select(CoarseIndexToRootFineIndex);
        }

        public IEnumerable<int> CoarseIndicesToFineIndices(IEnumerable<int> coarseIndices) {
            return coarseIndices.SelectMany(CoarseIndexToFineIndices);
        }

    }
}
