/*
 * Manages expense records in the Expenses table through DatabaseHelper and parameterized SQL,
 * showing them in a grid with today's and this month's totals beside an entry form. Selecting a
 * grid row copies its values into the form and stores its id in _selectedExpenseId, which update
 * and delete then act on. Each successful save, update or delete clears the form, then reloads the
 * list and the totals. The category is picked with tagged buttons and kept in _selectedCategory
 * rather than read from a text box. ExpenseRow carries each loaded row, with the amount and date
 * also preformatted as text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JaldaRo.Helpers;
using JaldaRo.Services;
using Microsoft.Data.SqlClient;

namespace JaldaRo.Views;

public partial class ExpenseWindow : Window
{
    /// <summary>
    /// -1 means no row is selected, and update and delete refuse any negative id. ClearForm resets
    /// it to -1, so each edit needs a fresh selection.
    /// </summary>
    private int _selectedExpenseId = -1;
    /// <summary>
    /// Empty until a category button is clicked or a row is selected, and saved as it stands, so an
    /// expense can be stored with an empty category.
    /// </summary>
    private string _selectedCategory = "";

    public ExpenseWindow()
    {
        InitializeComponent();
        // Only the defaults are set to today; the first list is unfiltered because LoadExpenses is
        // called with no arguments.
        DpExpDate.SelectedDate = DateTime.Today;
        DpFrom.SelectedDate = DateTime.Today;
        DpTo.SelectedDate = DateTime.Today;
        LoadExpenses();
        LoadSummary();
    }

    private void BtnCat_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button btn) return;
        // The button's Tag, not its caption, becomes the category.
        _selectedCategory = btn.Tag?.ToString() ?? "";
        TxtSelectedCat.Text = _selectedCategory;

        // Highlight selected button
        var parent = btn.Parent as WrapPanel;
        // Each child of the WrapPanel is cast to Button and reset to grey, so the highlight
        // applied next marks only the clicked button.
        if (parent != null)
            foreach (Button b in parent.Children)
                b.Background = new SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(55,65,81));

        btn.Background = new SolidColorBrush(
            System.Windows.Media.Color.FromRgb(233,69,96));
    }

    private void BtnSaveExpense_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(TxtExpName.Text))
        { MessageBox.Show("Please enter expense name!"); return; }
        // Any value decimal.TryParse accepts passes, including zero and negative amounts.
        if (!decimal.TryParse(TxtAmount.Text, out decimal amt))
        { MessageBox.Show("Please enter a valid amount!"); return; }
        if (DpExpDate.SelectedDate == null)
        { MessageBox.Show("Please select a date!"); return; }

        try
        {
            string sql = @"
                    INSERT INTO Expenses (ExpenseName, Category, Amount, ExpenseDate, Notes, AddedBy)
                    VALUES (@n, @cat, @amt, @dt, @notes, @by)";

            // .Date drops the time part, and AddedBy becomes an empty string when no user is
            // signed in.
            DatabaseHelper.ExecuteNonQuery(sql,
                new SqlParameter("@n", TxtExpName.Text.Trim()),
                new SqlParameter("@cat", _selectedCategory),
                new SqlParameter("@amt", amt),
                new SqlParameter("@dt", DpExpDate.SelectedDate.Value.Date),
                new SqlParameter("@notes", TxtExpNotes.Text.Trim()),
                new SqlParameter("@by", AuthService.CurrentUser?.Username ?? ""));

            MessageBox.Show("Expense saved! ✅");
            ClearForm();
            LoadExpenses();
            LoadSummary();
        }
        catch (Exception ex)
        { MessageBox.Show("Error: " + ex.Message); }
    }

    private void BtnUpdateExpense_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedExpenseId < 0) { MessageBox.Show("Please select an expense!"); return; }
        if (!decimal.TryParse(TxtAmount.Text, out decimal amt))
        { MessageBox.Show("Please enter a valid amount!"); return; }

        try
        {
            string sql = @"
                    UPDATE Expenses SET
                        ExpenseName=@n, Category=@cat, Amount=@amt,
                        ExpenseDate=@dt, Notes=@notes
                    WHERE ExpenseId=@id";

            // AddedBy is not in the UPDATE, so the user who first saved the row stays recorded.
            DatabaseHelper.ExecuteNonQuery(sql,
                new SqlParameter("@n", TxtExpName.Text.Trim()),
                new SqlParameter("@cat", _selectedCategory),
                new SqlParameter("@amt", amt),
                new SqlParameter("@dt",
                    DpExpDate.SelectedDate ?? DateTime.Today),
                new SqlParameter("@notes", TxtExpNotes.Text.Trim()),
                new SqlParameter("@id", _selectedExpenseId));

            MessageBox.Show("Updated! ✅");
            ClearForm();
            LoadExpenses();
            LoadSummary();
        }
        catch (Exception ex)
        { MessageBox.Show("Error: " + ex.Message); }
    }

    private void BtnDeleteExpense_Click(object sender, RoutedEventArgs e)
    {
        if (_selectedExpenseId < 0) { MessageBox.Show("Please select an expense!"); return; }
        // Nothing is deleted unless the answer is Yes.
        if (MessageBox.Show("Delete this expense?",
            "Confirm", MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;

        try
        {
            DatabaseHelper.ExecuteNonQuery(
                "DELETE FROM Expenses WHERE ExpenseId=@id",
                new SqlParameter("@id", _selectedExpenseId));
            MessageBox.Show("Deleted! ✅");
            ClearForm();
            LoadExpenses();
            LoadSummary();
        }
        catch (Exception ex)
        { MessageBox.Show("Error: " + ex.Message); }
    }

    /// <summary>
    /// "WHERE 1=1" lets each optional filter append with AND. The date filter applies only when
    /// both bounds are given, and BETWEEN is inclusive, so from = to = today returns today's rows.
    /// A blank or whitespace category adds no filter. Newest dates come first, with the higher id
    /// first on the same date.
    /// </summary>
    private void LoadExpenses(
        DateTime? from = null, DateTime? to = null, string cat = "")
    {
        string sql = @"
                SELECT ExpenseId, ExpenseName, Category, Amount,
                       ExpenseDate, Notes, AddedBy
                FROM Expenses WHERE 1=1";

        var parms = new List<SqlParameter>();

        if (from != null && to != null)
        {
            sql += " AND ExpenseDate BETWEEN @f AND @t";
            parms.Add(new SqlParameter("@f", from.Value.Date));
            parms.Add(new SqlParameter("@t", to.Value.Date));
        }
        if (!string.IsNullOrWhiteSpace(cat))
        {
            sql += " AND Category=@cat";
            parms.Add(new SqlParameter("@cat", cat));
        }
        sql += " ORDER BY ExpenseDate DESC, ExpenseId DESC";

        var dt = DatabaseHelper.ExecuteQuery(sql, parms.ToArray());
        var list = new List<ExpenseRow>();

        // AmountText uses N0, so 1250.75 shows as "Rs. 1,251" with the culture's separators, while
        // Amount keeps the exact value for editing.
        foreach (DataRow row in dt.Rows)
            list.Add(new ExpenseRow
            {
                ExpenseId = (int)row["ExpenseId"],
                ExpenseName = row["ExpenseName"].ToString()!,
                Category = row["Category"].ToString()!,
                Amount = (decimal)row["Amount"],
                AmountText = $"Rs. {(decimal)row["Amount"]:N0}",
                DateText = Convert.ToDateTime(row["ExpenseDate"])
                              .ToString("dd-MMM-yyyy"),
                Notes = row["Notes"].ToString()!,
                AddedBy = row["AddedBy"].ToString()!
            });

        DgExpenses.ItemsSource = list;
    }

    /// <summary>
    /// Both sums are computed on the database server with its own GETDATE. ISNULL turns an empty
    /// sum into 0, so Convert.ToDecimal always receives a number. The month total matches month and
    /// year together.
    /// </summary>
    private void LoadSummary()
    {
        var today = DatabaseHelper.ExecuteScalar(
            "SELECT ISNULL(SUM(Amount),0) FROM Expenses WHERE ExpenseDate=CAST(GETDATE() AS DATE)");
        var month = DatabaseHelper.ExecuteScalar(
            "SELECT ISNULL(SUM(Amount),0) FROM Expenses WHERE MONTH(ExpenseDate)=MONTH(GETDATE()) AND YEAR(ExpenseDate)=YEAR(GETDATE())");
        TxtTodayTotal.Text = $"Rs. {Convert.ToDecimal(today):N0}";
        TxtMonthTotal.Text = $"Rs. {Convert.ToDecimal(month):N0}";
    }

    private void DgExpenses_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // A null selection, as after ItemsSource is replaced, is ignored and leaves the form as it
        // is.
        if (DgExpenses.SelectedItem is ExpenseRow row)
        {
            _selectedExpenseId = row.ExpenseId;
            TxtExpName.Text = row.ExpenseName;
            _selectedCategory = row.Category;
            TxtSelectedCat.Text = row.Category;
            // Amount.ToString gives the full decimal, so an update parses back the exact stored
            // value.
            TxtAmount.Text = row.Amount.ToString();
            TxtExpNotes.Text = row.Notes;
            // The date is parsed back from the "dd-MMM-yyyy" display text, and today is used if
            // that parse fails.
            DpExpDate.SelectedDate = DateTime.TryParse(row.DateText, out DateTime d)
                ? d : DateTime.Today;
        }
    }

    private void BtnFilter_Click(object sender, RoutedEventArgs e)
    {
        if (DpFrom.SelectedDate == null || DpTo.SelectedDate == null)
        { MessageBox.Show("Please select a date range!"); return; }
        // Only the date range is applied; the category filter is not combined with it.
        LoadExpenses(DpFrom.SelectedDate, DpTo.SelectedDate);
    }

    private void BtnShowAll_Click(object sender, RoutedEventArgs e)
        => LoadExpenses();

    private void BtnFilterCat_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button btn)
        {
            string cat = btn.Tag?.ToString() ?? "";
            // Loads one category with no date range; an empty Tag shows every row.
            LoadExpenses(cat: cat);
        }
    }

    private void ClearForm()
    {
        _selectedExpenseId = -1;
        _selectedCategory = "";
        TxtExpName.Text = "";
        TxtAmount.Text = "";
        TxtExpNotes.Text = "";
        // Placeholder text shown while _selectedCategory is empty.
        TxtSelectedCat.Text = "— None —";
        DpExpDate.SelectedDate = DateTime.Today;
    }
}

/// <summary>
/// Grid item for one expense; the DataGrid binds to these properties, with raw Amount and ExpenseId
/// kept for editing and AmountText and DateText for display.
/// </summary>
public class ExpenseRow
{
    public int ExpenseId { get; set; }
    public string ExpenseName { get; set; } = "";
    public string Category { get; set; } = "";
    public decimal Amount { get; set; }
    public string AmountText { get; set; } = "";
    public string DateText { get; set; } = "";
    public string Notes { get; set; } = "";
    public string AddedBy { get; set; } = "";
}
