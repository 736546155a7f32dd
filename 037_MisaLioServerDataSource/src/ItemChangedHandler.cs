namespace MisaLio.Server.DataSource {
	/// <summary>
	/// Standard event handler method signature for the ItemChanged event.
	/// </summary>
    public delegate void ItemChangedHandler(object sender, ItemChangedEventArgs e);
}
