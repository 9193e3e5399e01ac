/*
 * Date cell state: a date number plus today, selected, enable and gray flags.
 */
namespace component
{
    public interface IDateItemRenderer
    {
        bool today { get; set; }

        bool selected { get; set; }

        bool enable { get; set; }

        int date { get; set; }

        bool gray { get; set; }
    }
}
