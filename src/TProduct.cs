/// <summary>
/// Holds one product with separate price and price_ios, sale and visibility flags, buy limits and a
/// publish window. Every field is a string that callers must parse.
/// </summary>
public class TProduct
{
    public string product_id;
    public string product_name;
    public string price;
    public string product_identity;
    public string discription;
    public string amount;
    public string price_ios;
    public string is_sale;
    public string visible;
    public string date_span;
    public string second_span;
    public string buy_limit;
    public string publish_date;
    public string publish_end;
}
