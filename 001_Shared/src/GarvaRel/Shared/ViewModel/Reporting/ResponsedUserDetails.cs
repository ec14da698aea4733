/*
 * Holds one entry of the flat detail list, either a row or a section header, chosen by which
 * factory method built it. IsRow tells the two kinds apart. For a row, GetSection returns null,
 * and for a section, GetRow returns null.
 */
namespace GarvaRel.Shared.ViewModel.Reporting
{
    public class ResponsedUserDetails
    {
        private SectionItem Section { get; set; }
        private RowItem Row { get; set; }
        /// <summary>
        /// Private setters mean the kind of an entry and its content can be set only by the two
        /// factory methods.
        /// </summary>
        private bool isRow { get; set; }

        public static ResponsedUserDetails CreateRow(RowItem row)
        {
            var rowEntity = new ResponsedUserDetails();
            rowEntity.Row = row;
            rowEntity.isRow = true;
            return rowEntity;
        }

        public static ResponsedUserDetails CreateSection(SectionItem section)
        {
            var sectionEntity = new ResponsedUserDetails();
            sectionEntity.Section = section;
            sectionEntity.isRow = false;
            return sectionEntity;
        }

        public RowItem GetRow()
        {
            return Row;
        }

        public SectionItem GetSection()
        {
            return Section;
        }

        public bool IsRow()
        {
            return isRow;
        }
    }
}
