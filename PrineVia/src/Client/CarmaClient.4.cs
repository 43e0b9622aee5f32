namespace PrineVia.Client
{
	public partial class BellariaClient
	{
	}
}
