namespace PrineVia.Client
{
	public partial class CarmaClient
	{
	}
}
