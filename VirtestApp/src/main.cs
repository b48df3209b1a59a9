using Utilities;
