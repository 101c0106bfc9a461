/*
 * Declares ReceiptDataModel, which holds no state and has only an empty constructor.
 */
namespace Model
{
    public class ReceiptDataModel
    {
        public ReceiptDataModel(){}
    }
}
