/*
 * The maker's namespaces that the first commit names in `using` lines and takes nothing from:
 * com.dradanor.audio (AppManager), com.dradanor.resources (ProductScreen, PurchasedBooksScreen),
 * com.dradanor.analytics (LegalScreen, LoggedInScreen), com.dradanor.platform (LoggedInScreen),
 * com.dradanor.collections (BookCell) and com.dradanor.amazon.rds (MainShopScreen). No class of
 * theirs is called (GameAnalytics is called from files without that using, so it stays global),
 * so none is written: declaring the namespaces is what lets those using lines resolve.
 */
namespace com.dradanor.audio
{
}

namespace com.dradanor.resources
{
}

namespace com.dradanor.analytics
{
}

namespace com.dradanor.platform
{
}

namespace com.dradanor.collections
{
}

namespace com.dradanor.amazon.rds
{
}
