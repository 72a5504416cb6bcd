/*
 * Shared enumerations: reader age bands, store cell button and product states, shop query and
 * screen kinds, menu data state, and account, menu button, book, app and page types.
 */
using UnityEngine;

public enum AgeRangeType
{
    notSet = 0,
    ages_0_3 = 1,
    ages_4_6 = 2,
    ages_7_plus = 3
}

public enum CellButtonState
{
    /// <summary>
    /// None is -1, and the members after Downloaded count up from 0.
    /// </summary>
    None = -1,
    Downloaded = 0,
    Downloading,
    AvailableToBuy,
    SubscriptionExpired,
    Deleting,
    AvailableToDownload,
    StoreUnavailable,
    View,
    Delete,
    Error
}

public enum DataQueryType
{
    global,
    featured,
    popular,
    searchWord,
    category,
    menus,
    free,
    allBooks,
    purchases
}

public enum DownloadedStatusType
{
    failed,
    success
}

public enum MenuStructureDataState
{
    /// <summary>
    /// none is -1, so a field left at its zero default reads as valid.
    /// </summary>
    none = -1,
    valid = 0,
    error,
    retrieving
}

public enum ProductIDState
{
    /// <summary>
    /// A zero-initialised field reads as storeUnavailable, not none.
    /// </summary>
    none = -1,
    storeUnavailable = 0,
    fetchingStoreData = 1,
    availableToPurchase = 2,
    purchased = 3,
    free = 4,
    downloaded = 5,
    availableToDownload = 6,
    subscriptionExpired = 7,
    editMode = 8,
    error = 9,
}

public enum AccountTypes
{
    aLaCarte = 0,
    subscription = 1
}

public enum DefaultMenuButtonType
{
    none = 0,
    home = 1,
    myBooks = 2,
    account = 3
}

public enum BookType
{
    Comic = 0,
    PictureBook
}

public enum ShopScreenType
{
    Main = 0,
    Search,
    Categories,
    CategoriesResults,
    DownloadedBooks,
    PurchasedBooks,
    Account,
    Product,
    None
}

public enum AppState
{
    Menu = 0,
    Book, 
    Shop
}

public enum PageSide
{
    Left = 0,
    Right
}
