namespace CityWorksService
{
    /// <summary>
    /// One JSON member for WebService.BuildJSON.
    /// </summary>
    public class NameValue
    {
        public NameValue(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public object Value { get; set; }
    }
}
