/// <summary>
/// The payment system under the name FuelEndUI uses; DallaRix.GetInstance() is
/// MGPaymentSystem.GetInstance().
/// </summary>
public class DallaRix : MGPaymentSystem
{
}
