// DailyRewardManager imports Bingo.Utilities and EnemyController imports Bingo.UIAnimation, but no
// type from either is used; the namespaces only have to exist.
namespace Bingo.Utilities
{
}

namespace Bingo.UIAnimation
{
}
