/*
 * Describes a position record with identifying strings, clone and update methods, and three
 * derived keys: account, channel and position.
 */
namespace Puzzle.Predefine.Interfaces.Services.Order
{
    public interface IPositionTemplate
    {
        string Key { get; set; }

        string Symbol { get; set; }

        string Exchange { get; set; }

        string BrokerID { get; set; }

        string AccountID { get; set; }

        void update(IPositionTemplate position);
        IPositionTemplate clone();

        string ToAccountKey();
        string ToChannelKey();
        string ToPositionKey();
    }
}
