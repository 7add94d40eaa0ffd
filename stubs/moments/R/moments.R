# Replacement of the two functions the Hist component calls from the moments package (not served here).
# Sample skewness: third central moment over the second central moment to the power 3/2.
skewness <- function(x, na.rm = FALSE) {
  if (na.rm) x <- x[!is.na(x)]
  d <- x - mean(x)
  mean(d^3) / mean(d^2)^(3 / 2)
}

# Sample kurtosis (not the excess): fourth central moment over the squared second central moment.
kurtosis <- function(x, na.rm = FALSE) {
  if (na.rm) x <- x[!is.na(x)]
  d <- x - mean(x)
  mean(d^4) / mean(d^2)^2
}
