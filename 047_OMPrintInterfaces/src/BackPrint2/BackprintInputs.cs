namespace BackPrint2
{
    /// <summary>
    /// The order's details that a backprint can show.
    /// </summary>
    public class BackprintInputs
    {
        public string Ordernumber { get; set; }
        public string Customername { get; set; }
        public string Labname { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
    }
}
