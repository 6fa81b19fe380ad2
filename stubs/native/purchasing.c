// Stand-in for the native billing plugin libPurchasing: holds the game's callbacks (nSetDelegates) and fires them for the Java billing stand-in.
#include <stdlib.h>
#include <string.h>

typedef void (*BasicCallback)(void);
typedef void (*MessageCallback)(const char *message);
typedef void (*ProductsCallback)(void *products, int count);
typedef void (*TransactionCallback)(const char *productId, const char *transactionId, const char *firstData, const char *secondData);
typedef void (*TransactionFailedCallback)(const char *productId, const char *transactionId, int errorCode);
typedef void (*RestoreCallback)(int restoreCount);

// Same layout as the game's MarketProductInternal.
typedef struct
{
	char *identifier;
	char *title;
	char *description;
	char *localizedPrice;
	float price;
	char *priceLocale;
} Product;

static BasicCallback _InitializationSucceeded;
static ProductsCallback _ProductsReceived;
static TransactionCallback _TransactionPurchased;
static TransactionFailedCallback _TransactionFailed;
static BasicCallback _FinishTransactionSucceeded;
static MessageCallback _RestoreFailed;

static Product *_Products;
static int _ProductCount;

void nSetDelegates(BasicCallback initializationSucceeded, MessageCallback initializationFailed, ProductsCallback productsReceived,
	BasicCallback productsFailed, TransactionCallback transactionPurchased, TransactionCallback transactionRestored,
	TransactionFailedCallback transactionFailed, BasicCallback finishTransactionSucceeded, MessageCallback finishTransactionFailed,
	RestoreCallback restoreSucceeded, MessageCallback restoreFailed)
{
	// The store stand-in never fails setup, product requests or consuming, and has nothing to restore.
	_InitializationSucceeded = initializationSucceeded;
	_ProductsReceived = productsReceived;
	_TransactionPurchased = transactionPurchased;
	_TransactionFailed = transactionFailed;
	_FinishTransactionSucceeded = finishTransactionSucceeded;
	_RestoreFailed = restoreFailed;
}

void Purchasing_FireInitializationSucceeded(void)
{
	if (_InitializationSucceeded)
		_InitializationSucceeded();
}

void Purchasing_FireTransactionPurchased(const char *productId, const char *transactionId, const char *firstData, const char *secondData)
{
	if (_TransactionPurchased)
		_TransactionPurchased(productId, transactionId, firstData, secondData);
}

void Purchasing_FireTransactionFailed(const char *productId, const char *transactionId, int errorCode)
{
	if (_TransactionFailed)
		_TransactionFailed(productId, transactionId, errorCode);
}

void Purchasing_FireFinishTransactionSucceeded(void)
{
	if (_FinishTransactionSucceeded)
		_FinishTransactionSucceeded();
}

void Purchasing_FireRestoreFailed(const char *message)
{
	if (_RestoreFailed)
		_RestoreFailed(message);
}

static char *Copy(const char *text)
{
	return strdup(text ? text : "");
}

// Products are gathered one by one, then handed over as one array, as the store answers.
void Purchasing_AddProduct(const char *identifier, const char *title, const char *description, const char *localizedPrice, float price, const char *priceLocale)
{
	_Products = realloc(_Products, sizeof(Product) * (_ProductCount + 1));
	Product *product = &_Products[_ProductCount++];
	product->identifier = Copy(identifier);
	product->title = Copy(title);
	product->description = Copy(description);
	product->localizedPrice = Copy(localizedPrice);
	product->price = price;
	product->priceLocale = Copy(priceLocale);
}

void Purchasing_FireProductsReceived(void)
{
	if (_ProductsReceived)
		_ProductsReceived(_Products, _ProductCount);
	for (int i = 0; i < _ProductCount; ++i)
	{
		free(_Products[i].identifier);
		free(_Products[i].title);
		free(_Products[i].description);
		free(_Products[i].localizedPrice);
		free(_Products[i].priceLocale);
	}
	free(_Products);
	_Products = NULL;
	_ProductCount = 0;
}
