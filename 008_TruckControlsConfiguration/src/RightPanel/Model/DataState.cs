namespace Truck.Controls.Configuration.RightPanel.Model
{
    /// <summary>
    /// Immutable result holding whether data changed and an error text.
    /// </summary>
    public class DataState
    {
        public bool DataChanged { get; private set; }
        public string ErrorMessage { get; private set; }

        public DataState(bool dataChanged, string errorMessage)
        {
            DataChanged = dataChanged;
            ErrorMessage = errorMessage;
        }
    }
}
