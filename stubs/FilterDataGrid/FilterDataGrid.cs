// Stand-in for FilterDataGrid: a plain DataGrid whose columns can be marked as filtered (no filter UI)
namespace FilterDataGrid;

public class FilterDataGrid : System.Windows.Controls.DataGrid
{
}

public class DataGridTextColumn : System.Windows.Controls.DataGridTextColumn
{
    public bool IsColumnFiltered { get; set; }
}
