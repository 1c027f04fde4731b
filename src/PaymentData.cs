/// <summary>
/// Holds an array of user rows and an array of payment statuses.
/// </summary>
public class PaymentData{
		public TUser[] t_user;
		public PaymentStatus[] payment_status;
}

public class PaymentStatus{
		public string propaty_code;
		public string product_identity;
}
