namespace De.DalnoVel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using De.DorraRo.Model;

    /// <summary>
    /// Places the print objects of print tasks on the roll: side by side while they fit the roll
    /// width, in rows one after the other. With <see cref="LantavoNestMode.NestLikeDocuments"/>
    /// neighbouring tasks on the same media, roll and set are joined as long as the joined print
    /// stays within the maximum height.
    /// </summary>
    public static class LantavoNester
    {
        /// <summary>
        /// Sets the print position of every print object and returns the (possibly joined) tasks in order.
        /// </summary>
        /// <param name="printTasks">The tasks in print order.</param>
        /// <param name="printSetting">Nesting mode and maximum print height (mm, 0 = no limit).</param>
        /// <param name="rollWidthTolerance">How far (mm) a row may exceed the roll width.</param>
        public static IReadOnlyList<LantavoPrintTask> PlacePrintObjects(IReadOnlyList<LantavoPrintTask> printTasks, LantavoPrintSetting printSetting, double rollWidthTolerance)
        {
            if (printTasks == null)
            {
                throw new ArgumentNullException(nameof(printTasks));
            }

            if (printSetting == null)
            {
                throw new ArgumentNullException(nameof(printSetting));
            }

            var result = new List<LantavoPrintTask>();
            foreach (var printTask in printTasks.Where(x => x.PrintObjects.Any()))
            {
                Place(printTask.PrintObjects, rollWidthTolerance);

                var previous = result.LastOrDefault();
                if (printSetting.NestingMode == LantavoNestMode.NestLikeDocuments && previous != null && CanJoin(previous, printTask, printSetting.MaximumHeight, rollWidthTolerance))
                {
                    foreach (var printObject in printTask.PrintObjects.ToList())
                    {
                        previous.PrintObjects.Add(printObject);
                    }

                    Place(previous.PrintObjects, rollWidthTolerance);
                    continue;
                }

                result.Add(printTask);
            }

            return result;
        }

        private static bool CanJoin(LantavoPrintTask first, LantavoPrintTask second, double maximumHeight, double rollWidthTolerance)
        {
            var a = first.PrintObjects.First();
            var b = second.PrintObjects.First();
            if (!first.SameMediaIdAndSize(second) || a.RollWidth != b.RollWidth || a.SetNumber != b.SetNumber || a.RollWidth <= 0)
            {
                return false;
            }

            if (maximumHeight <= 0)
            {
                return true;
            }

            return PlacedHeight(first.PrintObjects.Concat(second.PrintObjects).ToList(), rollWidthTolerance) <= maximumHeight;
        }

        /// <summary>
        /// Rows from the top left: an object goes right of the previous one while the row fits the
        /// roll width (plus tolerance), otherwise it starts the next row below the highest object
        /// of the row. Without a roll width every object gets a row of its own.
        /// </summary>
        private static void Place(IEnumerable<LantavoPrintObject> printObjects, double rollWidthTolerance)
        {
            double left = 0, top = 0, rowHeight = 0;
            foreach (var printObject in printObjects)
            {
                var size = printObject.SizeForNesting;
                var limit = printObject.RollWidth + rollWidthTolerance;
                if (left > 0 && (printObject.RollWidth <= 0 || left + size.Width > limit))
                {
                    top += rowHeight;
                    left = 0;
                    rowHeight = 0;
                }

                printObject.PrintPosition = new LantavoMillimeterPosition(left, top);
                left += size.Width;
                rowHeight = Math.Max(rowHeight, size.Height);
            }
        }

        private static double PlacedHeight(IList<LantavoPrintObject> printObjects, double rollWidthTolerance)
        {
            var positions = printObjects.Select(x => x.PrintPosition).ToList();
            Place(printObjects, rollWidthTolerance);
            var height = printObjects.Max(x => x.PrintPosition.Top + x.SizeForNesting.Height);
            for (int i = 0; i < printObjects.Count; i++)
            {
                printObjects[i].PrintPosition = positions[i];
            }

            return height;
        }
    }
}
